/*
 * Composite test step that runs its appended sub-steps in order and yields one extra frame after
 * each one. The Append overloads return the scenario for chaining. An int becomes a frame wait and
 * a float becomes a scaled-seconds wait, so steps, nested scenarios and delays can be mixed
 * freely.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Extensions;
using IntegrationTests.Steps;
using YieldInstructions;


namespace IntegrationTests.Scenarios
{
    public class Scenario : TestStep
    {
        public override string Name { get; }


        public Scenario(string name = null)
        {
            // Without a name the runtime type name is used, so subclasses label themselves in
            // messages.
            Name = name ?? GetType().GetRealTypeName();
        }

        public Scenario Append(IEnumerator subStep)
        {
            AddSubStep(subStep);
            return this;
        }

        public Scenario Append(params IEnumerator[] subSteps)
        {
            foreach (var step in subSteps)
            {
                Append(step);
            }
            return this;
        }

        public IEnumerator[] GetSubSteps()
        {
            return SubSteps.ToArray();
        }

        public Scenario Append(int frames)
        {
            Append(new WaitFrames(frames));
            return this;
        }

        public Scenario Append(float scaledSeconds)
        {
            Append(new WaitSeconds(scaledSeconds));
            return this;
        }

        protected override IEnumerator InternalExecute()
        {
            foreach (var scenario in SubSteps)
            {
                yield return scenario;
                yield return null;
            }
        }

        public override string ToString()
        {
            // Steps are marked with '#' while finders use '*', so a message chain shows which of
            // its entries are steps.
            return (Parent == null ? string.Empty : $"{Parent} => ") + $"#{Index} {Name}";
        }
    }
}
