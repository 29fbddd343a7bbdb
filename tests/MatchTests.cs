using System;
using System.Collections.Generic;
using System.Linq;
using Lorrevia.GameUtils.Mode;
using Lorrevia.Input;
using UnityEngine;
using Xunit;
using Actions = CharacterInput.InputActions;

/// <summary>
/// The match in a solo game: the menu's setup, the stage, the survivor's keys, goals, items and
/// the monster's catch, driven as keys, contacts and frames would.
/// </summary>
public class MatchTests : IDisposable
{
    public void Dispose()
    {
        TestGame.Stop();
        GameManager.Clear();
    }

    [Fact]
    public void MonsterBotWalksTowardItsTargetAlongItsPath()
    {
        StageScript stage = StageScene.StartSoloStage(out _);
        MonsterController monster = stage.Monster;
        Pathfinding.Path path = null;
        monster.GetComponent<Seeker>().pathCallback += p => path = p;
        TestGame.StepUntil(() => path != null, 900);
        Vector3 from = monster.transform.position;
        Vector3 end = path.vectorPath[path.vectorPath.Count - 1];

        TestGame.Step(120);

        Vector3 to = monster.transform.position;
        Assert.True(Vector3.Distance(from, to) > 1f, "moved " + from + " -> " + to);
        Assert.True(Vector3.Distance(to, end) < Vector3.Distance(from, end));
        Assert.Equal(from.y, to.y);
        Assert.True(monster.GetComponent<CharacterController>().isGrounded);
    }
}
