/*
 * Checks the event dispatcher, the timer, the operations runner and the scene doors by stepping
 * the engine loop by hand, without running the whole game. Each test begins from a reset loop;
 * only the doors test launches a GameSession.
 */
using System.Collections.Generic;
using NUnit.Framework;
using Operations;
using UnityEngine;
using Utils;

namespace Game.Tests
{
    /// <summary>
    /// The project's own machinery that rests on the engine stand-in: events, timers, start-up
    /// operations.
    /// </summary>
    public class EngineTests
    {
        /// <summary>
        /// Resets before each test so that objects and timers left by an earlier test do not tick
        /// here.
        /// </summary>
        [SetUp]
        public void Reset() => EngineLoop.Reset();

        [Test]
        public void EventManager_HandlerDetachingDuringDispatch_RunsThisTimeOnly()
        {
            var calls = new List<string>();
            void Second(ConfigApplied e) => calls.Add("second");
            void First(ConfigApplied e)
            {
                calls.Add("first");
                // Second is detached while the first Send is running, yet still runs that time;
                // the expected list shows it is absent from the second Send.
                EventManager.Detach<ConfigApplied>(Second);
            }
            EventManager.Attach<ConfigApplied>(First);
            EventManager.Attach<ConfigApplied>(Second);

            EventManager.Send(new ConfigApplied());
            EventManager.Send(new ConfigApplied());
            // Detached at the end so that the handler does not stay attached for later tests.
            EventManager.Detach<ConfigApplied>(First);

            CollectionAssert.AreEqual(new[] { "first", "second", "first" }, calls);
        }

        [Test]
        public void TimerUpdater_CallsEachSecondOfGameTime_AndDropsACallbackThatThrows()
        {
            var timer = new GameObject("Timer").AddComponent<TimerUpdater>();
            var ticks = 0;
            var failing = 0;
            timer.Subscribe(() => ticks++, realtime: false);
            timer.Subscribe(() => { failing++; throw new System.InvalidOperationException(); }, realtime: false);

            for (var i = 0; i < 75; i++)
            {
                // 75 steps of 1/30 second make 2.5 seconds of game time; the three expected ticks
                // mean the first call comes before a full second has passed.
                EngineLoop.Step(1f / 30f);
            }

            Assert.AreEqual(3, ticks);
            // The throwing callback runs once, then is dropped and never called again.
            Assert.AreEqual(1, failing);
        }

        private class CountedOperation : AbstractOperation
        {
            /// <summary>
            /// Static list, so it is cleared at the start of the test that reads it.
            /// </summary>
            public static readonly List<string> Started = new List<string>();

            protected override void StartOperationInternal() => Started.Add(name);

            public void Finish() => CompleteOperation();
        }

        [Test]
        public void OperationsManager_RunsChildOperationsInOrder_ReportsProgress_AndEnds()
        {
            CountedOperation.Started.Clear();
            var manager = new GameObject("Operations").AddComponent<OperationsManager>();
            var first = new GameObject("First").AddComponent<CountedOperation>();
            var second = new GameObject("Second").AddComponent<CountedOperation>();
            first.transform.SetParent(manager.transform);
            second.transform.SetParent(manager.transform);
            var completed = false;
            manager.AllOperationsCompleted += () => completed = true;

            EngineLoop.Step(0.1f);
            // Only the first child starts; the second waits until the first completes and starts
            // on the next step.
            CollectionAssert.AreEqual(new[] { "First" }, CountedOperation.Started);
            first.Finish();
            EngineLoop.Step(0.1f);
            CollectionAssert.AreEqual(new[] { "First", "Second" }, CountedOperation.Started);
            EngineLoop.Step(0.1f);
            Assert.AreEqual(1f, manager.TotalProgress);
            second.Finish();
            EngineLoop.Step(0.1f);

            Assert.IsTrue(completed);
            // The comparison uses Unity's equality, under which a destroyed object equals null.
            Assert.IsTrue(manager == null, "the manager removes itself when done");
        }
    
        [Test]
        public void Doors_CloseAndChangeScene_LoadsTheSceneBetweenBeginAndEndEvents()
        {
            var events = new List<string>();
            void Begin(UI.BeginSceneChangingEvent e) => events.Add($"begin {e.NewScene} {UnityEngine.SceneManagement.SceneManager.GetActiveScene().name}");
            void End(UI.EndSceneChangingEvent e) => events.Add($"end {e.NewScene} {UnityEngine.SceneManagement.SceneManager.GetActiveScene().name}");
            using var game = GameSession.Start();
            EventManager.Attach<UI.BeginSceneChangingEvent>(Begin);
            EventManager.Attach<UI.EndSceneChangingEvent>(End);

            Assert.IsTrue(game.WaitForScene(SceneName.IntroScene));

            // Each entry records the active scene at the time of the event: the begin event fires
            // while LoadShipyard is still active, the end event after IntroScene has loaded.
            CollectionAssert.AreEqual(new[] { "begin IntroScene LoadShipyard", "end IntroScene IntroScene" }, events);
        }
    }
}
