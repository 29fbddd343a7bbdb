/*
 * Serves random tips from a GameTips asset that is loaded once from Resources and cached in a
 * static field.
 */
using System.Collections.Generic;
using UnityEngine;
using Lorrevia.Utils;

namespace Lorrevia.Scripts.Behaviours
{
    [CreateAssetMenu(menuName = "Other/Game Tips")]
    public class GameTips : ScriptableObject
    {
        public List<string> SurvivorTips, MonsterTips;
        private static GameTips instance;
        public static string GetTip(Teams? team)
        {
            if(instance == null)
                instance = Resources.Load<GameTips>("GameTips");
            if(team.HasValue)
            {
                switch(team)
                {
                    // Monster gets monster tips; every other team falls back to survivor tips.
                    case Teams.Monster:
                        return instance.MonsterTips.PickOne();
                    default:
                        return instance.SurvivorTips.PickOne();
                }
            }
            // With no team, both lists are drawn from as one: with 3 survivor and 2 monster tips,
            // a draw of 3 maps to MonsterTips[0].
            int total = instance.SurvivorTips.Count + instance.MonsterTips.Count;
            int rand = GameMath.Random.Next(total);
            if(rand < instance.SurvivorTips.Count)
                return instance.SurvivorTips[rand];
            return instance.MonsterTips[rand - instance.SurvivorTips.Count];
        }
    }
}
