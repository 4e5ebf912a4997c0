// The host's part of a match: registers the stand-in services, builds the deck and the leader
// skills, runs the controller to its end and prints the result. Typed lines are keys for the open
// menu. Options: --computer (the computer plays both seats), --tutorial.
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Fensalix.Asset;
using Fensalix.BoardGame.Animals.ConsoleViews;
using Fensalix.BoardGame.Animals.Controller;
using Fensalix.BoardGame.Animals.Model;
using Fensalix.Character;
using HeavisideCreations;
using HeavisideCreations.Graphics.Camera;
using HeavisideCreations.Input;
using HeavisideCreations.Sts;
using HeavisideCreations.UI.Menu;
using UnityEngine;

namespace Fensalix.BoardGame.Animals.Example
{
    internal static class Program
    {
        /// <summary>
        /// Nine cards of each of the four types make a 36-card deck, and index / 9 gives the type,
        /// so index 20 is type 2.
        /// </summary>
        private const int c_CardCountPerType = 9;
        /// <summary>
        /// The same type number is given to the agents and to the x1.2 leader skill.
        /// </summary>
        private const int c_FalconType = 3;

        private static async Task Main(string[] args)
        {
            ServiceLocator.Register<ICamera>(new ConsoleCamera());
            ServiceLocator.Register<ICharacterCollection>(new ConsoleCharacterCollection());
            ServiceLocator.Register<IAssetCache>(new BlankAssetCache());

            var leaderSkills = new (ILeaderSkillMaster Skill, string Name)[]
            {
                (new ScoreModifierLeaderSkillMaster(0, 1.5f), "Monkey bonus x1.5"),
                (new ScoreModifierLeaderSkillMaster(1, 1.5f), "Insect bonus x1.5"),
                (new ScoreModifierLeaderSkillMaster(c_FalconType, 1.2f), "Falcon bonus x1.2"),
                (new ExtraTurnLeaderSkillMaster(), "an extra turn in the last round"),
            };
            var situationView = new ConsoleSituationView();
            // -1 gives the user no seat, so the computer plays both.
            var userPlayerIndex = args.Contains("--computer") ? -1 : 0;

            var controller = SituationControllerFactory.CreateController(new SituationControllerArgs
            {
                IsTutorial = args.Contains("--tutorial"),
                RoundCount = 3,
                DeckCards = Enumerable.Range(0, 4 * c_CardCountPerType).Select(index => new CardModelMaster(index / c_CardCountPerType)).ToList(),
                ScoreCalculator = ScoreCalculatorFactory.GetScoreCalculator(),
                PlayerAgents = AgentFactory.CreateAgents(2, userPlayerIndex, c_FalconType, new GameObject("Menus").transform, situationView,
                                                         Vector3.zero, new ConsoleInstructionView()),
                SelectableLeaderSkills = leaderSkills.Select(entry => entry.Skill).ToList(),
                GetLeaderSkillViewModel = skill => new TextViewModel(leaderSkills.First(entry => entry.Skill == skill).Name),
                SituationView = situationView,
                CardAnimatorCollection = new ConsoleCardAnimatorCollection(),
            });

            // A background thread does not keep the process alive, so the match result ends the
            // program even while ReadLine is still waiting.
            new Thread(ReadKeys) { IsBackground = true }.Start();
            await controller.Run().AsTask();

            // The list order is the seat order, so P0 is seat 0.
            var points = controller.ResultScore.PlayerScoreList.Select((score, index) => $"P{index} {score.Point}");
            Console.WriteLine($"result: {string.Join(", ", points)}");
        }

        /// <summary>Hands each typed key to the open menu.</summary>
        private static void ReadKeys()
        {
            string line;
            // ReadLine gives null when input ends, which stops key reading but not the match.
            while ((line = Console.ReadLine()) != null)
            {
                // Case is ignored, so "Decide" and "decide" give the same key.
                if (!Enum.TryParse(line.Trim(), true, out UnifiedKey.UI key))
                {
                    Console.WriteLine("keys: left, right, decide, cancel");
                }
                else if (!MenuView.ProcessInput(new KeyInput(key)))
                {
                    Console.WriteLine("no menu is open");
                }
            }
        }
    }
}
