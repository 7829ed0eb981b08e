/*
 * Chooses one of two enumerator lists when it runs, not when it is built, and yields each chosen
 * enumerator as a sub-step with a one-frame pause after each. The scene-name constructor turns the
 * condition into a comparison of the active scene's name with the enum value's text.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.SceneManagement;

namespace IntegrationTests.Steps
{
    public class BranchedTestStep : AbstractBranchedTestStep
    {
        private readonly IEnumerator[] _branchTrue;
        private readonly IEnumerator[] _branchFalse;
        private readonly Func<bool> _condition;

        private bool _conditionSatisfied;

        public BranchedTestStep(
            Func<bool> condition, IEnumerable<IEnumerator> branchTrue, IEnumerable<IEnumerator> branchFalse
        )
        {
            _condition = condition;
            // Materialised into arrays so the given sequences are enumerated once, at
            // construction.
            _branchTrue = branchTrue.ToArray();
            _branchFalse = branchFalse.ToArray();
        }

        public BranchedTestStep(
            SceneName isCurrentScene, IEnumerable<IEnumerator> branchTrue, IEnumerable<IEnumerator> branchFalse
        ) : this(() => SceneManager.GetActiveScene().name == isCurrentScene.ToString(), branchTrue, branchFalse)
        {
        }

        protected override IEnumerator InternalExecute()
        {
            // Stored so InternalParams reports which branch was taken, as "True" or "False".
            _conditionSatisfied = _condition();
            var steps = _conditionSatisfied ? _branchTrue : _branchFalse;
            foreach (var step in steps)
            {
                yield return AddSubStep(step);
                yield return null;
            }
        }

        protected override string InternalParams => _conditionSatisfied.ToString();
    }
}
