/*
 * Builds the end-of-match score sheet for the monster and each survivor and carries it over the
 * network. CreateScoring snapshots raw counts from the live controllers, and Read rebuilds the
 * same counts from a message produced by Write. Both finish with UpdateScores, so totals are
 * recomputed on every machine rather than sent. Survivor totals depend on the whole Scoring object
 * (winner, team-wide sums, whether everyone survived), so all survivor entries must be in place
 * before UpdateScores runs. Write and Read must keep their fields in the same order and widths.
 */
using Lorrevia;
using Lorrevia.Game;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

public class Scoring
{
    /// <summary>
    /// Common base for one player's entry: the player slot, the gamer resolved for it, and a total
    /// that UpdateScore fills in.
    /// </summary>
    public abstract class EntityScore
    {
        protected byte slot;
        protected IGamer gamer;

        /// <summary>
        /// Zero until UpdateScore runs. Each UpdateScore call rebuilds it from zero, so calling it
        /// again does not double-count.
        /// </summary>
        protected int calc_TotalScore;

        public byte Slot
        {
            get { return this.slot; }
        }

        public IGamer Gamer
        {
            get { return gamer; }
        }

        public int TotalScore
        {
            get { return this.calc_TotalScore; }
        }

        public abstract void UpdateScore(Scoring scoring);
        public abstract void Write(NetworkWriter writer);
        public abstract Teams Team { get; }
    }

    public class MonsterScore : EntityScore
    {
        private int rank;
        private int totemsPlaced;
        private int survivorsCaught;
        private int survivorsKilled;
        private int survivorsKilledFirstAttempt;
        private int trapsSetOff;
        private int survivorsCrazed;

        public int Rank
        {
            get { return this.rank; }
        }

        public int TotemsPlaced
        {
            get { return this.totemsPlaced; }
        }

        /// <summary>
        /// Capped at 20 totems at 40 points each, so 25 totems still yield 800.
        /// </summary>
        public int TotemsScore
        {
            get { return Math.Min(this.totemsPlaced, 20) * 40; }
        }

        public int SurvivorsCaught
        {
            get { return this.survivorsCaught; }
        }

        /// <summary>
        /// At most six catches count, at 100 each, for up to 600.
        /// </summary>
        public int SurvivorsCaughtScore
        {
            get { return Math.Min(this.survivorsCaught, 6) * 100; }
        }

        public int SurvivorsKilled
        {
            get { return this.survivorsKilled; }
        }

        /// <summary>
        /// Kills have no cap: 150 per kill.
        /// </summary>
        public int SurvivorsKilledScore
        {
            get { return this.survivorsKilled * 150; }
        }

        public int SurvivorsKilledFirstAttempt
        {
            get { return this.survivorsKilledFirstAttempt; }
        }

        public int SurvivorsKilledFirstAttemptScore
        {
            get { return this.survivorsKilledFirstAttempt * 100; }
        }
        
        public int TrapsSetOff
        {
            get { return this.trapsSetOff; }
        }

        /// <summary>
        /// Traps cap at 10 for up to 500. Crazed survivors below also cap at 10, at 25 each, for up
        /// to 250.
        /// </summary>
        public int TrapsSetOffScore
        {
            get { return Math.Min(this.trapsSetOff, 10) * 50; }
        }

        public int SurvivorsCrazed
        {
            get { return this.survivorsCrazed; }
        }

        public int SurvivorsCrazedScore
        {
            get { return Math.Min(this.survivorsCrazed, 10) * 25; }
        }

        public override Teams Team
        {
            get { return Teams.Monster; }
        }

        /// <summary>
        /// Example: the monster wins in classic mode with 3 totems, 2 catches, 2 kills, 1 crazed
        /// survivor and no traps, giving 400 + 120 + 200 + 300 + 25 = 1045.
        /// </summary>
        public override void UpdateScore(Scoring scoring)
        {
            this.calc_TotalScore = 0;
            // WinnerTeam is null for end reasons other than a win, and then no team gets a win
            // bonus.
            if (scoring.WinnerTeam == Teams.Monster)
            {
                this.calc_TotalScore += 400;
            }

            this.calc_TotalScore += this.TotemsScore;
            this.calc_TotalScore += this.SurvivorsCaughtScore;
            this.calc_TotalScore += this.SurvivorsKilledScore;
            this.calc_TotalScore += this.SurvivorsCrazedScore;
            // First-attempt kill points apply only outside classic mode, while traps set off count
            // in every mode.
            if (!GameModesHelper.IsClassic(scoring.gameMode))
            {
                this.calc_TotalScore += this.SurvivorsKilledFirstAttemptScore;
            }
            this.calc_TotalScore += this.TrapsSetOffScore;
        }

        public static MonsterScore CreateMonsterScore(MonsterController mc)
        {
            MonsterScore score = new MonsterScore();
            score.slot = mc.PlayerSlot;
            score.rank = mc.Selection.Rank;
            score.totemsPlaced = mc.Data.TotemsPlaced;
            score.survivorsCaught = mc.Data.CaughtSurvivors;
            score.survivorsKilled = mc.Data.KilledSurvivors;
            score.gamer = mc.Selection.Gamer;
            score.survivorsKilledFirstAttempt = mc.Data.KilledSurvivorsFirstAttempt;
            score.survivorsCrazed = mc.Data.CrazedSurvivors;
            score.trapsSetOff = mc.Data.TrapsSetOff;

            // A monster still in the Catch state at match end gets one extra kill, so the catch
            // under way counts as a kill.
            if (mc.Data.State == MonsterData.MonsterStates.Catch)
            {
                score.survivorsKilled++;
            }

            return score;
        }

        public override void Write(NetworkWriter writer)
        {
            // Layout: the slot byte, then seven Int16 counts in this exact order, which Read
            // consumes in the same order. Counts are narrowed to short, so each must fit in 16
            // bits.
            writer.Write(this.slot);
            writer.Write((short)this.totemsPlaced);
            writer.Write((short)this.survivorsCaught);
            writer.Write((short)this.survivorsKilled);
            writer.Write((short)this.survivorsCrazed);
            writer.Write((short)this.survivorsKilledFirstAttempt);
            writer.Write((short)this.trapsSetOff);
            writer.Write((short)this.rank);
        }

        public static MonsterScore Read(NetworkReader reader)
        {
            MonsterScore score = new MonsterScore();
            score.slot = reader.ReadByte();
            // The gamer is not sent. It is looked up from the slot on the receiving side and stays
            // null if no player holds that slot.
            MilkNetworkPlayerBehaviour mnpb =  MilkNetworkManager.singleton.GetPlayerFromSlot(score.slot);
            if (mnpb != null)
            {
                score.gamer = mnpb.Gamer;
            }
            score.totemsPlaced = reader.ReadInt16();
            score.survivorsCaught = reader.ReadInt16();
            score.survivorsKilled = reader.ReadInt16();
            score.survivorsCrazed = reader.ReadInt16();
            score.survivorsKilledFirstAttempt = reader.ReadInt16();
            score.trapsSetOff = reader.ReadInt16();
            score.rank = reader.ReadInt16();

            return score;
        }
    }

    public class SurvivorScore : EntityScore
    {
        private bool survived;
        private int rank;
        private int pickedUpTapes;
        private int specialGoals;
        private int brokenSigils;
        private int pickedUpBatteries;
        private int usedConsumibles;
        private int shouts;
        private int lightsticksThrown;
        private int monsterFlashes;
        private int partnersSaved;
        private int disabledTotems;
        private int compassActivations;

        public bool Survived
        {
            get { return this.survived; }
        }

        public int Rank
        {
            get { return this.rank; }
        }

        public int PickedUpTapes
        {
            get { return this.pickedUpTapes; }
        }

        public int PickedTapesScore
        {
            get { return this.pickedUpTapes * 100; }
        }

        /// <summary>
        /// Credit for tapes picked by teammates: the team total minus this survivor's own, at 60
        /// each. With 5 team tapes and 2 of its own, this gives 180.
        /// </summary>
        public int GetTeamPickedTapesScore(Scoring scoring)
        {
            return (scoring.TotalTapesPicked - this.pickedUpTapes) * 60;
        }

        public int SpecialGoals
        {
            get { return this.specialGoals; }
        }

        public int SpecialGoalsScore
        {
            get { return this.specialGoals * 160; }
        }
        
        /// <summary>
        /// Each team rate is 60% of the personal rate for the same category: 96 of 160 here, 60 of
        /// 100 for tapes, and 24 of 40 for sigils.
        /// </summary>
        public int GetTeamSpecialGoalsScore(Scoring scoring)
        {
            return (scoring.TotalSpecialGoals - this.specialGoals) * 96;
        }

        public int BrokenSigils
        {
            get { return this.brokenSigils; }
        }

        public int BrokenSigilsScore
        {
            get { return this.brokenSigils * 40; }
        }

        public int GetTeamBrokenSigilsScore(Scoring scoring)
        {
            return (scoring.TotalSigilsBroken - this.brokenSigils) * 24;
        }

        public int PickedUpBatteries
        {
            get { return this.pickedUpBatteries; }
        }

        public int PickedBatteriesScore
        {
            get { return this.pickedUpBatteries * 25; }
        }

        public int UsedConsumibles
        {
            get { return this.usedConsumibles; }
        }

        public int UsedConsumiblesScore
        {
            get { return this.usedConsumibles * 50; }
        }

        /// <summary>
        /// Shouts, lightsticks and compass activations have no per-item score. They only decide the
        /// no-use bonuses in UpdateScore.
        /// </summary>
        public int Shouts
        {
            get { return this.shouts; }
        }
        
        public int LightsticksThrown
        {
            get { return this.lightsticksThrown; }
        }
        
        /// <summary>
        /// Flashes cap at 10 at 25 each. Partners saved cap at 4 (up to 300), and disabled totems
        /// cap at 5 (up to 250).
        /// </summary>
        public int MonsterFlashesScore
        {
            get { return Math.Min(this.monsterFlashes, 10) * 25; }
        }

        public int PartnersSaved
        {
            get { return this.partnersSaved; }
        }

        public int PartnersSavedScore
        {
            get { return Math.Min(this.partnersSaved, 4) * 75; }
        }

        public int DisabledTotem
        {
            get { return this.disabledTotems; }
        }
        
        public int DisabledTotemScore
        {
            get { return Math.Min(this.disabledTotems, 5) * 50; }
        }

        public int CompassActivations
        {
            get { return this.compassActivations; }
        }

        public override Teams Team
        {
            get { return Teams.Survivors; }
        }

        public override void UpdateScore(Scoring scoring)
        {
            this.calc_TotalScore = 0;
            // Every bonus in this block needs a survivor win. The team and personal item scores
            // below are added whoever won.
            if (scoring.WinnerTeam == Teams.Survivors)
            {
                this.calc_TotalScore += 750;
                
                // The lightstick and compass no-use bonuses exist only outside classic mode.
                if (!GameModesHelper.IsClassic(scoring.gameMode))
                {
                    if (this.lightsticksThrown == 0)
                    {
                        this.calc_TotalScore += 500;
                    }

                    if (this.compassActivations == 0)
                    {
                        this.calc_TotalScore += 1000;    
                    }
                }

                if (this.shouts == 0)
                {
                    this.calc_TotalScore += 200;
                }

                // Example: survivors win outside classic mode, and this survivor threw no
                // lightsticks, used the compass, never shouted and survived, but a teammate did
                // not. That gives 750 + 500 + 200 + 250 = 1700 before item scores.
                if (this.survived)
                {
                    this.calc_TotalScore += 250;
                }

                if (scoring.EveryoneSurvived)
                {
                    this.calc_TotalScore += 500;
                }
            }
            this.calc_TotalScore += this.GetTeamPickedTapesScore(scoring);
            this.calc_TotalScore += this.GetTeamSpecialGoalsScore(scoring);
            this.calc_TotalScore += this.GetTeamBrokenSigilsScore(scoring);
            this.calc_TotalScore += this.UsedConsumiblesScore;

            this.calc_TotalScore += this.PickedTapesScore;
            this.calc_TotalScore += this.SpecialGoalsScore;
            this.calc_TotalScore += this.BrokenSigilsScore;
            this.calc_TotalScore += this.PickedBatteriesScore;
            
            this.calc_TotalScore += this.MonsterFlashesScore;
            this.calc_TotalScore += this.PartnersSavedScore;
            this.calc_TotalScore += this.DisabledTotemScore;
        }

        public static SurvivorScore CreateSurvivorScore(SurvivorController sc)
        {
            // Copies raw counts only. Survived requires being alive and not in the Caught state,
            // so a survivor caught at match end does not count as surviving. brokenSigils is taken
            // from FinaleKeysOpened.
            return new SurvivorScore
            {
                slot  = sc.PlayerSlot,
                gamer = sc.Selection.Gamer,
                rank = sc.Selection.Rank,
                pickedUpTapes = sc.Data.TapesFound,
                specialGoals = sc.Data.SpecialGoalsAccomplished,
                brokenSigils = sc.Data.FinaleKeysOpened,
                pickedUpBatteries = sc.Data.BatteriesFound,
                usedConsumibles = sc.Data.UsedConsumibleItems,
                survived = sc.Data.IsAlive && sc.Data.State != SurvivorData.SurvivorStates.Caught,
                shouts = sc.Data.ShoutCount,
                lightsticksThrown = sc.Data.LightsticksDropped,
                monsterFlashes = sc.Data.MonsterFlashes,
                partnersSaved = sc.Data.PartnerSaves,
                disabledTotems = sc.Data.DisabledTotems,
                compassActivations = sc.Data.CompassActivations
            };
        }

        public override void Write(NetworkWriter writer)
        {
            // Layout: the slot byte, the survived bool, then twelve Int16 counts ending with rank.
            // It must match Read field for field.
            writer.Write(this.slot);
            writer.Write(this.survived);
            writer.Write((short)this.pickedUpTapes);
            writer.Write((short)this.specialGoals);
            writer.Write((short)this.brokenSigils);
            writer.Write((short)this.pickedUpBatteries);
            writer.Write((short)this.usedConsumibles);
            writer.Write((short)this.shouts);
            writer.Write((short)this.lightsticksThrown);
            writer.Write((short)this.monsterFlashes);
            writer.Write((short)this.partnersSaved);
            writer.Write((short)this.disabledTotems);
            writer.Write((short)this.compassActivations);
            writer.Write((short)this.rank);
        }

        public static SurvivorScore Read(NetworkReader reader)
        {
            SurvivorScore score = new SurvivorScore();
            score.slot = reader.ReadByte();
            // As for the monster, the gamer comes from a slot lookup on the receiving side and may
            // stay null.
            MilkNetworkPlayerBehaviour mnpb =  MilkNetworkManager.singleton.GetPlayerFromSlot(score.slot);
            if (mnpb != null)
            {
                score.gamer = mnpb.Gamer;
            }
            score.survived = reader.ReadBoolean();
            score.pickedUpTapes = reader.ReadInt16();
            score.specialGoals = reader.ReadInt16();
            score.brokenSigils = reader.ReadInt16();
            score.pickedUpBatteries = reader.ReadInt16();
            score.usedConsumibles = reader.ReadInt16();
            score.shouts = reader.ReadInt16();
            score.lightsticksThrown = reader.ReadInt16();
            score.monsterFlashes = reader.ReadInt16();
            score.partnersSaved = reader.ReadInt16();
            score.disabledTotems = reader.ReadInt16();
            score.compassActivations = reader.ReadInt16();
            score.rank = reader.ReadInt16();
            
            return score;
        }
    }

    /// <summary>
    /// State of one finished match. survivorScores keeps the order of stage.Survivors, or of the
    /// message when built by Read.
    /// </summary>
    private GameModes gameMode;
    private StageScript.EndStageReasons endReason;
    private float matchLength;
    private byte localSlot;
    private MonsterScore monsterScore;
    private List<SurvivorScore> survivorScores;

    /// <summary>
    /// Normal wins and disconnect wins both map to a team. Any other end reason yields null.
    /// </summary>
    public Teams? WinnerTeam
    {
        get
        {
            switch (this.endReason)
            {
                case StageScript.EndStageReasons.MonsterWon:
                case StageScript.EndStageReasons.Disconnected_MonsterWon:
                    return Teams.Monster;

                case StageScript.EndStageReasons.SurvivorsWon:
                case StageScript.EndStageReasons.Disconnected_SurvivorWon:
                    return Teams.Survivors;

                default:
                    return null;
            }
        }
    }
    
    public GameModes GameMode
    {
        get { return gameMode; }
    }

    public StageScript.EndStageReasons EndReason
    {
        get { return endReason; }
    }
    
    public float MatchLength
    {
        get { return matchLength; }
    }

    public byte LocalSlot
    {
        get { return localSlot; }
    }

    public MonsterScore Monster
    {
        get { return monsterScore; }
    }

    public List<SurvivorScore> Survivors
    {
        get { return survivorScores; }
    }

    /// <summary>
    /// The Total sums are recomputed on each access from the survivor entries. Survivor UpdateScore
    /// uses them for team credits.
    /// </summary>
    public int TotalTapesPicked
    {
        get
        {
            int total = 0;
            foreach (SurvivorScore score in this.survivorScores)
            {
                total += score.PickedUpTapes;
            }
            return total;
        }
    }

    public int TotalSpecialGoals
    {
        get
        {
            int total = 0;
            foreach (SurvivorScore score in this.survivorScores)
            {
                total += score.SpecialGoals;
            }
            return total;
        }
    }

    public int TotalSigilsBroken
    {
        get
        {
            int total = 0;
            foreach (SurvivorScore score in this.survivorScores)
            {
                total += score.BrokenSigils;
            }
            return total;
        }
    }

    /// <summary>
    /// Returns true when there are no survivor entries, since no entry can fail the check.
    /// </summary>
    public bool EveryoneSurvived
    {
        get
        {
            foreach (SurvivorScore score in this.survivorScores)
            {
                if (!score.Survived)
                    return false;
            }
            return true;
        }
    }

    /// <summary>
    /// Instances come only from CreateScoring or Read, which both fill every field and run
    /// UpdateScores.
    /// </summary>
    private Scoring()
    {
    }

    public EntityScore GetLocalFullScore()
    {
        return this.GetFullScore(this.localSlot);
    }

    public EntityScore GetFullScore(byte slot)
    {
        // The monster is matched first. Returns null when no entry uses the slot.
        if (this.monsterScore != null && this.monsterScore.Slot == slot)
        {
            return this.monsterScore;
        }

        foreach (SurvivorScore score in this.survivorScores)
        {
            if (score.Slot == slot)
            {
                return score;
            }
        }

        return null;
    }

    public SurvivorScore GetSurvivorScore(byte slot)
    {
        foreach (SurvivorScore score in this.survivorScores)
        {
            if (score.Slot == slot)
            {
                return score;
            }
        }

        return null;
    }

    /// <summary>
    /// Counts only entries whose slot is below 100: the monster first if it qualifies, then
    /// survivors in list order. Returns null past the end. Example: with monster slot 2 and
    /// survivors with slots 150 and 5, index 0 gives the monster, index 1 gives the slot-5
    /// survivor, and index 2 gives null.
    /// </summary>
    public EntityScore GetFullScoreByIndex(int index)
    {
        bool localMonster = this.monsterScore != null && this.monsterScore.Slot < 100;
        if (localMonster)
        {
            if (index == 0)
                return this.monsterScore;
        }

        if (!localMonster)
        {
            // Without a qualifying monster, the index is shifted by one so that the survivor test
            // i == index - 1 starts at the first counted survivor.
            index ++;
        }

        for (int i = 0;i < this.survivorScores.Count;++i)
        {
            bool localSurvivor = this.survivorScores[i].Slot < 100;
            if (!localSurvivor)
            {
                // Each skipped survivor also shifts the target, so only counted entries use up
                // index positions.
                index++;
            }
            else if (i == index - 1)
            {
                return this.survivorScores[i];
            }
        }

        return null;
    }

    /// <summary>
    /// Unknown slots score 0 instead of failing.
    /// </summary>
    public int GetScore(byte slot)
    {
        EntityScore es = this.GetFullScore(slot);
        if (es != null)
        {
            return es.TotalScore;
        }

        return 0;
    }

    private void UpdateScores()
    {
        // The monster entry is absent when the stage had no monster.
        if (this.monsterScore != null)
        {
            this.monsterScore.UpdateScore(this);
        }

        foreach (SurvivorScore s in this.survivorScores)
        {
            s.UpdateScore(this);
        }
    }

    public static Scoring CreateScoring(StageScript.EndStageReasons endReason)
    {
        StageScript stage = StageScript.Instance;

        Scoring scoring = new Scoring();
        // Here the local slot comes from the local character. Read takes it from the network
        // manager instead.
        scoring.localSlot = stage.LocalCharacter.PlayerSlot;
        scoring.gameMode = stage.GameMode;
        scoring.endReason = endReason;
        // Match length in seconds since the stage start time.
        scoring.matchLength = Time.time - stage.StartTime;

        if (stage.Monster != null)
        {
            scoring.monsterScore = MonsterScore.CreateMonsterScore(stage.Monster as MonsterController);
        }

        scoring.survivorScores = new List<SurvivorScore>(stage.Survivors.Count);
        int totalCrazeds = 0;
        foreach (SurvivorController sc in stage.Survivors)
        {
            totalCrazeds += sc.Data.TimesCrazed;
            scoring.survivorScores.Add(SurvivorScore.CreateSurvivorScore(sc));
        }

        // Runs only after every survivor entry is added, because survivor totals read the
        // team-wide sums and EveryoneSurvived.
        scoring.UpdateScores();

        return scoring;
    }
    
    public void Write(NetworkWriter writer)
    {
        // Enums travel as single bytes, so their values must fit in 0 to 255.
        writer.Write((byte)this.gameMode);
        writer.Write((byte)this.endReason);
        writer.Write(this.matchLength);
        // A presence flag comes before the monster block, so a match without a monster round-trips
        // with a null monster.
        if (this.monsterScore != null)
        {
            writer.Write(true);
            this.monsterScore.Write(writer);
        }
        else
        {
            writer.Write(false);
        }
        // The survivor count is an Int16, followed by that many survivor blocks.
        writer.Write((short)this.survivorScores.Count);
        foreach (SurvivorScore score in this.survivorScores)
        {
            score.Write(writer);
        }
    }

    public static Scoring Read(NetworkReader reader)
    {
        Scoring scoring = new Scoring();
        scoring.gameMode = (GameModes)reader.ReadByte();
        // Not sent: each receiver fills in its own local slot, so LocalSlot differs from machine
        // to machine.
        scoring.localSlot = MilkNetworkManager.singleton.LocalSlot;
        scoring.endReason = (StageScript.EndStageReasons)reader.ReadByte();
        scoring.matchLength = reader.ReadSingle();
        if (reader.ReadBoolean())
        {
            scoring.monsterScore = MonsterScore.Read(reader);
        }
        else
        {
            scoring.monsterScore = null;
        }
        short count = reader.ReadInt16();
        scoring.survivorScores = new List<SurvivorScore>(count);
        for (int i = 0;i < count;++i)
        {
            SurvivorScore score = SurvivorScore.Read(reader);
            scoring.survivorScores.Add(score);
        }

        // Totals are never sent. They are rebuilt here from the received counts using the same
        // rules as the sender.
        scoring.UpdateScores();

        return scoring;
    }
}
