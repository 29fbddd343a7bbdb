using Lorrevia.Logic.Buffs;
using Lorrevia.Utils;
using Pathfinding;
using UnityEngine;
using Xunit;

/// <summary>
/// Rules the stats rest on: buffs, bounded values and the wounded speed.
/// </summary>
public class RulesTests
{
    /// <summary>
    /// This is the smallest entity that can carry buffs: a survivor that can move, with a null
    /// definition.
    /// </summary>
    private class Entity : EntityData
    {
        public Entity() : base(Teams.Survivors, null)
        {
        }

        public override bool CanMove => true;

        public override bool FreeLook => false;

        public override CharacterDefinition Definition => null;
    }

    [Fact]
    public void TemporaryBuffChangesTheStatUntilItWearsOffAndHitsDoNotStack()
    {
        // A fresh clock, because the end of the test checks Time.time.
        TestGame.Stop();
        Entity survivor = new Entity();
        BuffedFloat speed = new BuffedFloat(1f);
        BuffFloat slow = new BuffFloat(BuffTypes.Multiplicative, GameGlobals.CairnSpeedReductionFactor);
        survivor.AddTemporaryBuff(speed, slow, 1f);
        TestGame.Step(30);
        survivor.AddTemporaryBuff(speed, slow, 1f);
        // The second hit renews the slow instead of stacking it. Stacking would give 0.85 × 0.85 =
        // 0.7225.
        Assert.Equal(0.85f, speed.Value);

        TestGame.Step(45);
        // Buffs expire only when Update runs, so the wait calls it every frame.
        survivor.Update();
        Assert.Equal(0.85f, speed.Value);
        TestGame.StepUntil(() =>
        {
            survivor.Update();
            return speed.Value == 1f;
        });
        // The first hit alone would have worn off after about one second. Running past 1.5 s shows
        // the second hit restarted the duration.
        Assert.True(Time.time > 1.5f);
    }

    [Fact]
    public void BuffsApplySetThenAddThenMultiplyWhateverOrderTheyCameIn()
    {
        BuffedFloat stat = new BuffedFloat(5f);
        BuffFloat doubled = new BuffFloat(BuffTypes.Multiplicative, 2f);
        BuffFloat plusThree = new BuffFloat(BuffTypes.Additive, 3f);
        BuffFloat setTen = new BuffFloat(BuffTypes.SetValue, 10f);
        stat.AddBuff(doubled);
        stat.AddBuff(plusThree);
        stat.AddBuff(setTen);
        // The set value comes first, then the addition, then the multiplication: 10 + 3 = 13, × 2
        // = 26.
        Assert.Equal(26f, stat.Value);

        stat.RemoveBuff(setTen);
        // Without the set value: 5 + 3 = 8, × 2 = 16.
        Assert.Equal(16f, stat.Value);
        stat.RemoveBuff(doubled);
        stat.RemoveBuff(plusThree);
        Assert.Equal(5f, stat.Value);
    }

    [Fact]
    public void LimitedFloatStaysBetweenZeroAndItsMaximum()
    {
        LimitedFloat sanity = new LimitedFloat(1000);
        sanity.Value = 1500f;
        Assert.Equal(1000f, sanity.Value);
        sanity.Value = -200f;
        Assert.Equal(0f, sanity.Value);

        sanity.Value = 800f;
        sanity.MaxValue = 500f;
        // Lowering the maximum pulls the value down with it.
        Assert.Equal(500f, sanity.Value);
        sanity.MaxValue = -700f;
        // A negative maximum is stored as its absolute value. The value stays at 500 because it is
        // under 700.
        Assert.Equal(700f, sanity.MaxValue);
        Assert.Equal(500f, sanity.Value);
    }

    [Fact]
    public void OnEmptyIsRaisedOnlyWhenTheValueCrossesToZero()
    {
        LimitedFloat stamina = new LimitedFloat(6f);
        int empties = 0;
        stamina.OnEmpty += value => empties++;
        stamina.Value = 2f;
        // Going from 2 to -1 clamps to 0 and raises OnEmpty once.
        stamina.Value = -1f;
        Assert.Equal(1, empties);
        // Reset raises nothing.
        stamina.Reset();
        Assert.Equal(1, empties);
        stamina.Value = 3f;
        stamina.Value = 0f;
        Assert.Equal(2, empties);
    }

    [Theory]
    [InlineData(3, 1f)]
    [InlineData(2, 0.98f)]
    [InlineData(1, 0.9625f)]
    public void WoundedSpeedSlowsAfterALostLifeAndMoreOnTheLast(int livesLeft, float expected)
    {
        LimitedInt lives = new LimitedInt(3);
        lives.Value = livesLeft;
        // The comparison uses 5 decimal places to absorb float rounding.
        Assert.Equal(expected, GameGlobals.SurvivorWoundedSpeed(lives, 2f), 5);
    }
}

/// <summary>
/// The bots' paths, asked of their Seeker as BotEntityMovement does (the bots themselves need a stage).
/// </summary>
public class BotPathTests
{
    [Fact]
    public void PathAskedForComesBackThroughTheCallbackEndingAtTheTarget()
    {
        TestGame.Stop();
        // The pathfinder has to exist before the Seeker can ask for a path.
        new GameObject("Pathfinder").AddComponent<AstarPath>();
        GameObject bot = new GameObject("Bot");
        bot.transform.position = new Vector3(2f, 0f, 3f);
        Seeker seeker = bot.AddComponent<Seeker>();
        Path arrived = null;
        seeker.pathCallback += p => arrived = p;

        Vector3 target = new Vector3(-20.3f, 0f, 41.7f);
        ABPath asked = ABPath.Construct(bot.transform.position, target);
        seeker.StartPath(asked, null);
        TestGame.StepUntil(() => arrived != null);

        // The callback hands back the same path object that was asked for.
        Assert.Same(asked, arrived);
        Assert.False(arrived.error);
        Assert.Equal(bot.transform.position, arrived.vectorPath[0]);
        // The end point only has to land within 0.5 of the target.
        Assert.True(Vector3.Distance(target, arrived.vectorPath[arrived.vectorPath.Count - 1]) < 0.5f);
    }
}
