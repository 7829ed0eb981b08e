/*
 * Branched step with nothing to do on the false side: when the condition fails it only waits one
 * frame, using a SkipFrame enumerator created once per instance.
 */
using System;
using System.Collections;

namespace IntegrationTests.Steps
{
    public class ConditionalTestStep : BranchedTestStep
    {
        public ConditionalTestStep(Func<bool> condition, params IEnumerator[] onTrue)
            : base(condition, onTrue, new[] { SkipFrame() })
        {
        }

        public ConditionalTestStep(SceneName isCurrentScene, params IEnumerator[] onTrue)
            : base(isCurrentScene, onTrue, new[] { SkipFrame() })
        {
        }

        private static IEnumerator SkipFrame()
        {
            yield return null;
        }
    }
}
