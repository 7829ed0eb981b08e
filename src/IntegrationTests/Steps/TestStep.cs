/*
 * Base for integration test steps; each step is itself an IEnumerator that a coroutine runner can
 * drive. Setup injects dependencies and passes down the parent, index, input and logger. MoveNext
 * then lazily starts Execute, which wraps a subclass's InternalExecute with event asserts,
 * pre-asserts, post-asserts and an optional timeout. Sub-steps added with AddSubStep inherit the
 * input and logger and are yielded from the parent's body.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Data;
using Extensions;
using Newtonsoft.Json;
using NUnit.Framework;
using UI.Popup;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using Zenject;

namespace IntegrationTests.Steps
{
    public abstract class TestStep : IEnumerator
    {
        private readonly List<ISimpleAssert> _postAsserts = new List<ISimpleAssert>();
        private readonly List<ISimpleAssert> _preAsserts = new List<ISimpleAssert>();
        private readonly List<IEventAssert> _eventAsserts = new List<IEventAssert>();

        /// <summary>
        /// Sub-steps in the order they were added, either TestStep or plain IEnumerator; a TestStep
        /// added by AddSubStep takes the list length at that moment as its index.
        /// </summary>
        private readonly List<IEnumerator> _subSteps = new List<IEnumerator>();

        /// <summary>
        /// A value of zero or less, such as the default -1, means Execute registers no timeout.
        /// </summary>
        protected float Timeout { get; private set; } = -1;

        [Inject] protected readonly PlayerData PlayerData;
        [Inject] protected readonly PopupManager PopupManager;
        [Inject] protected readonly ServerManager ServerManager;
        [Inject] protected readonly BlueprintDatabase BlueprintDatabase;
        private IEnumerator _enumerator;
        protected abstract IEnumerator InternalExecute();

        public virtual string Name { get { return GetType().GetRealTypeName(); } }

        protected IEnumerable<IEnumerator> SubSteps { get { return _subSteps; } }
        protected virtual string InternalParams { get { return ""; } }
        protected ITestLogger Logger { get; private set; }
        protected TestInput TestInput { get; private set; }
        protected object Parent { get; private set; }
        protected internal int Index { get; private set; }

        /// <summary>
        /// Execute is created on the first call rather than at construction, so subscriptions,
        /// asserts and the timeout start only when iteration begins, after Setup.
        /// </summary>
        public bool MoveNext()
        {
            if (_enumerator == null)
            {
                _enumerator = Execute();
            }
            return _enumerator.MoveNext();
        }

        public void Reset()
        {
            _enumerator.Reset();
            _enumerator = null;
        }

        public object Current { get { return _enumerator.Current; } }

        public TestStep AddPreAsserts(params ISimpleAssert[] asserts)
        {
            _preAsserts.AddRange(asserts);
            return this;
        }

        public TestStep AddPostAsserts(params ISimpleAssert[] asserts)
        {
            _postAsserts.AddRange(asserts);
            return this;
        }

        public TestStep AddEventAsserts(params IEventAssert[] asserts)
        {
            _eventAsserts.AddRange(asserts);
            return this;
        }

        private IEnumerator Execute()
        {
            foreach (var eventAssert in _eventAsserts)
            {
                eventAssert.Subscribe();
            }
            foreach (var assert in _preAsserts)
            {
                assert.PerformAssert("preAssert");
            }

            // The timeout callback only stores the exception; this iterator throws it on the next
            // MoveNext after a yielded value, so the failure comes out of the step itself.
            Exception timeoutException = null;
            // Copied so the callback's message keeps the value in force when the step started,
            // even if SetTimeout is called later.
            var timeout = Timeout;
            if (timeout > 0)
            {
                TimeoutProvider.Instance.AddTimeout(this, timeout, () =>
                {
                    var exception = new TimeoutException(string.Format("{0} => Timeout: {1:F2} seconds", this, timeout));
                    exception.Data["Sender"] = Name;
                    timeoutException = exception;
                }, true);
            }

            // The body is stepped by hand rather than yielded whole, so the timeout can be checked
            // between its yields; each yielded value passes to the runner unchanged.
            var execution = InternalExecute();
            while (execution.MoveNext())
            {
                yield return execution.Current;
                if (timeoutException != null)
                {
                    throw timeoutException;
                }
            }

            // Reached only if the body finishes without throwing; otherwise TearDown is what
            // removes the timeout.
            TimeoutProvider.Instance.RemoveTimeout(this);
            
            foreach (var eventAssert in _eventAsserts)
            {
                eventAssert.Unsubscribe();
                eventAssert.PerformAssert("eventAssert");
            }
            foreach (var assert in _postAsserts)
            {
                assert.PerformAssert("postAssert");
            }
            OnComplete();
            yield return null;
        }

        protected virtual void OnComplete()
        {
            Logger?.Log(string.Format("Completed: {0}", this));
        }

        public void Setup(object parent, int currentIndex, TestInput testInput, ITestLogger logger)
        {
            ProjectContext.Instance.Container.Inject(this);
            Logger = logger;
            TestInput = testInput;
            Index = currentIndex;
            Parent = parent;
            // Counted before SetUp so that sub-steps SetUp adds, which AddSubStep has already set
            // up, are not set up twice; only the earlier ones are redone with this step's input
            // and logger.
            var existingSubStepCount = _subSteps.Count;
            SetUp();
            var index = 0;
            // Here the indices count only TestStep entries: for [step, plain IEnumerator, step]
            // the two steps get 0 and 1, where AddSubStep gave them 0 and 2.
            foreach (var step in _subSteps.Take(existingSubStepCount).Where(x => x is TestStep).Cast<TestStep>())
            {
                step.Setup(this, index++, testInput, logger);
            }
            SetupAsserts(_preAsserts);
            SetupAsserts(_postAsserts);
            SetupAsserts(_eventAsserts);
        }

        [SetUp]
        public virtual void SetUp()
        {
        }

        private void SetupAsserts<T>(IList<T> asserts) where T : IAssert
        {
            for (var index = 0; index < asserts.Count; index++)
            {
                var assert = asserts[index];
                assert.Setup(this, index);
            }
        }

        /// <summary>
        /// Undoes the timeout and event subscriptions made by Execute; this is needed when Execute
        /// stops early, for instance by throwing, because its own cleanup then never runs.
        /// </summary>
        public void TearDown()
        {
            TimeoutProvider.Instance.RemoveTimeout(this);
            foreach (var eventAssert in _eventAsserts)
            {
                eventAssert.Unsubscribe();
            }
        }

        /// <summary>
        /// The sub-step gets this step as its parent and shares its TestInput and Logger; returning
        /// it lets the body write yield return AddSubStep(...).
        /// </summary>
        protected TestStep AddSubStep(TestStep subStep)
        {
            subStep.Setup(this, _subSteps.Count, TestInput, Logger);
            _subSteps.Add(subStep);
            return subStep;
        }

        protected IEnumerator AddSubStep(IEnumerator subStep)
        {
            var step = subStep as TestStep;
            if (step != null)
            {
                return AddSubStep(step);
            }
            _subSteps.Add(subStep);
            return subStep;
        }

        public TestStep SetTimeout(float timeout)
        {
            Timeout = timeout;
            return this;
        }

        public TestStep SetLogger(ITestLogger logger)
        {
            Logger = logger;
            return this;
        }

        public TestStep SetDefaultLogger()
        {
            Logger = DefaultLogger.Instance;
            return this;
        }

        public TestStep SetNullLogger()
        {
            Logger = NullLogger.Instance;
            return this;
        }

        /// <summary>
        /// For example, sub-step 0 of top-level step 3 reads '#3 LoadSceneTestStep(...) =&gt; #0
        /// WaitSceneTestStep(...)'. The parent part recurses through each ancestor's ToString, and
        /// the parentheses appear only when InternalParams is non-empty.
        /// </summary>
        public override string ToString()
        {
            var hierarchy = Parent == null ? string.Empty : string.Format("{0} => ", Parent);
            var info = hierarchy + string.Format("#{0} {1}", Index, GetType().GetRealTypeName());
            if (!string.IsNullOrEmpty(InternalParams))
            {
                info += "(" + InternalParams + ")";
            }
            return info;
        }

        protected internal string LocalAssertMessage(string message)
        {
            return string.Format("{0} => {1}", this, message);
        }
    }
}
