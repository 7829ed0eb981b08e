/*
 * Test step that finds a UI Text and animates the given string into it with DOTween, then waits
 * for the tween to complete.
 */
using System.Collections;
using DG.Tweening;
using IntegrationTests.Finders;
using NUnit.Framework;
using UI;
using UnityEngine;
using UnityEngine.UI;


namespace IntegrationTests.Steps
{
    public class WriteTextStep : TestStep
    {
        private readonly IFinder<Text> _outputFinder;
        private readonly string _text;


        public WriteTextStep(IFinder<Text> outputFinder, string text)
        {
            _outputFinder = outputFinder;
            _text = text;
        }

        protected override IEnumerator InternalExecute()
        {
            Assert.IsNotNull(_text, LocalAssertMessage("Input text string is null!"));
            var input = _outputFinder.Find(this);
            Assert.IsTrue(input != null, LocalAssertMessage("Output text field not found!"));
            Assert.IsTrue(input.isActiveAndEnabled, LocalAssertMessage("Output text is disabled"));
            
            // With SetSpeedBased, 32 is a rate rather than a duration, so longer strings take
            // proportionally longer; the linear ease keeps the rate even, and rich text is off.
            yield return input.DOText(_text, 32f, false).SetSpeedBased(true).SetEase(Ease.Linear).Play().WaitForCompletion();
        }

        protected override string InternalParams { get { return _text; } }
    }
}
