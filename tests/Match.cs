/*
 * Sets up and runs a whole match the way a host would. The constructor registers a console camera,
 * a console character collection and a blank asset cache in the service locator, sends Console
 * output into a synchronized buffer, and builds the situation controller with two agents and a
 * console situation view. Tests call Start, then Press keys into whichever menu is open or call
 * PlayOut, and read the captured Lines or Count fragments in them. Console redirection, the
 * service locator and Time.timeScale are process-wide, which is why the assembly attribute turns
 * off parallel test runs.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Fensalix.Asset;
using Fensalix.BoardGame.Animals.ConsoleViews;
using Fensalix.BoardGame.Animals.Controller;
using Fensalix.BoardGame.Animals.Model;
using Fensalix.BoardGame.Animals.View;
using Fensalix.Character;
using HeavisideCreations;
using HeavisideCreations.Graphics.Camera;
using HeavisideCreations.Input;
using HeavisideCreations.Sts;
using HeavisideCreations.UI.Menu;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Fensalix.BoardGame.Animals.Tests
{
    /// <summary>A match set up as the example host does, with the console output captured.</summary>
    internal sealed class Match : IDisposable
    {
        /// <summary>
        /// Limit for the polling loops in Press and PlayOut.
        /// </summary>
        private static readonly TimeSpan s_Timeout = TimeSpan.FromSeconds(60);

        private readonly StringWriter m_Output = new StringWriter();
        /// <summary>
        /// Captured at construction, so Dispose puts back whatever writer was current before the
        /// match.
        /// </summary>
        private readonly TextWriter m_ConsoleOut = Console.Out;
        private Task m_Run;

        public Match(int userPlayerIndex, IEnumerable<ICardModelMaster> deck, IReadOnlyList<ILeaderSkillMaster> leaderSkills,
                     bool isTutorial = false, ISituationView situationView = null)
        {
            Time.timeScale = 100f;
            ServiceLocator.Register<ICamera>(new ConsoleCamera());
            ServiceLocator.Register<ICharacterCollection>(new ConsoleCharacterCollection());
            ServiceLocator.Register<IAssetCache>(new BlankAssetCache());
            // The match runs asynchronously, so its writes and the test's writes go through one
            // lock.
            Console.SetOut(TextWriter.Synchronized(m_Output));

            // A test can pass in its own view, for example one without the talk loop.
            situationView ??= new ConsoleSituationView();
            Controller = SituationControllerFactory.CreateController(new SituationControllerArgs
            {
                IsTutorial = isTutorial,
                RoundCount = 3,
                DeckCards = deck,
                ScoreCalculator = ScoreCalculatorFactory.GetScoreCalculator(),
                PlayerAgents = AgentFactory.CreateAgents(2, userPlayerIndex, Falcon, new GameObject("Menus").transform, situationView,
                                                         Vector3.zero, new ConsoleInstructionView()),
                SelectableLeaderSkills = leaderSkills,
                GetLeaderSkillViewModel = skill => new TextViewModel($"skill {leaderSkills.ToList().IndexOf(skill)}"),
                SituationView = situationView,
                CardAnimatorCollection = new ConsoleCardAnimatorCollection(),
            });
        }

        /// <summary>
        /// Card types match the argument positions of Deck: monkeys 0, insects 1, moles 2, falcons
        /// 3.
        /// </summary>
        public const int Monkey = 0;
        public const int Insect = 1;
        public const int Falcon = 3;

        public ISituationController Controller { get; }

        /// <summary>
        /// Splitting on '\n' and trimming the line ends also removes a '\r' left by Windows line
        /// endings.
        /// </summary>
        public string[] Lines => m_Output.ToString().Split('\n').Select(line => line.TrimEnd()).ToArray();

        /// <summary>
        /// For example, Deck(3, 0, 0, 9) gives three type-0 cards followed by nine type-3 cards;
        /// Enumerable.Repeat puts the same master instance in every copy of a type.
        /// </summary>
        public static ICardModelMaster[] Deck(int monkeys, int insects, int moles, int falcons)
        {
            return new[] { monkeys, insects, moles, falcons }
                .SelectMany((count, type) => Enumerable.Repeat<ICardModelMaster>(new CardModelMaster(type), count)).ToArray();
        }

        public int Count(string fragment) => Lines.Count(line => line.Contains(fragment));

        /// <summary>
        /// The task is kept so that Press and PlayOut can tell when the match has ended, which
        /// means both need Start to have been called first.
        /// </summary>
        public Task Start() => m_Run = Controller.Run().AsTask();

        /// <summary>Hands the key in as soon as a menu is open to take it.</summary>
        public void Press(UnifiedKey.UI key)
        {
            var deadline = DateTime.UtcNow + s_Timeout;
            // ProcessInput returns false while no open menu accepts the key, so the key is offered
            // again after each wait of up to 2 ms.
            while (!MenuView.ProcessInput(new KeyInput(key)))
            {
                Assert.True(DateTime.UtcNow < deadline, $"no menu took {key}");
                // Wait returns true once the run has finished, and a key can then never be taken.
                Assert.False(m_Run.Wait(2), $"the match ended before {key}");
            }
        }

        /// <summary>Passes every remaining user turn until the match ends.</summary>
        public void PlayOut()
        {
            var deadline = DateTime.UtcNow + s_Timeout;
            // Cancel is sent repeatedly until the run completes; whether a menu accepts it is not
            // checked.
            while (!m_Run.Wait(2))
            {
                Assert.True(DateTime.UtcNow < deadline, "the match did not end");
                MenuView.ProcessInput(new KeyInput(UnifiedKey.UI.Cancel));
            }
        }

        /// <summary>
        /// Only the console writer is restored; the service registrations and the time scale stay
        /// as they are.
        /// </summary>
        public void Dispose() => Console.SetOut(m_ConsoleOut);
    }
}
