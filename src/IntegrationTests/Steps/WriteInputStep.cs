/*
 * Types text into an InputField found by a finder, using DOTween to tween the field's text from
 * its current content to the target. Before that it asserts that the field and its text component
 * exist and are active and enabled.
 */
using System;
using System.Collections;
using DG.Tweening;
using IntegrationTests.Finders;
using NUnit.Framework;
using UnityEngine;
using UnityEngine.UI;

namespace IntegrationTests.Steps
{
	public class WriteInputStep : TestStep
	{
		private readonly Func<string> _text;
		private readonly IFinder<InputField> _outputFinder;

		/// <summary>
		/// A fixed string is wrapped in a getter so both constructors share one path.
		/// </summary>
		public WriteInputStep(IFinder<InputField> outputFinder, string text) : this(outputFinder, () => text)
		{
		}

		public WriteInputStep(IFinder<InputField> outputFinder, Func<string> textGetter)
		{
			_outputFinder = outputFinder;
			_text = textGetter;
		}

		protected override IEnumerator InternalExecute()
		{
			Assert.IsNotNull(_text, LocalAssertMessage("Input text string is null!"));
			var inputField = _outputFinder.Find(this);
			Assert.IsTrue(inputField != null, LocalAssertMessage("Inputfield not found!"));
			Assert.IsTrue(inputField.isActiveAndEnabled, LocalAssertMessage("Inputfield is disabled"));
			Assert.IsTrue(inputField.textComponent != null, LocalAssertMessage("Output text field not found!"));
			Assert.IsTrue(inputField.textComponent.isActiveAndEnabled, LocalAssertMessage("Output text is disabled"));

			// The getter is read when the tween starts; SetSpeedBased makes 32 a speed rather than
			// a duration, and the step waits for the tween to finish.
			yield return DOTween
				.To(() => inputField.text, x => inputField.text = x, _text(), 32)
				.SetTarget(inputField)
				.SetSpeedBased()
				.SetEase(Ease.Linear)
				.Play()
				.WaitForCompletion();
		}

		protected override string InternalParams => _text();
	}
}
