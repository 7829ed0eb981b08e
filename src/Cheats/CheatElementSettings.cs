/*
 * Describes one cheat element to build. Each of the three static factories sets the element type,
 * the tab and just the fields that kind of element reads: a name and a parameterless callback for
 * buttons, a name, a string callback and initial input text for input buttons, and a text getter
 * for outputs.
 */
using System;
using UnityEngine;

namespace Cheats
{
    public class CheatElementSettings
    {
        public CheatElementType Type { get; private set;}
        public CheatTabType TabType { get; private set; }
        public string Name { get; private set; }
        public string InputText { get; private set; }
        /// <summary>
        /// This is the only property with a public setter, so a getter can be attached after a
        /// factory call. CheatInputButton reads it as the source of the value it passes to its
        /// string callback.
        /// </summary>
        public Func<string> TextFunc { get; set; }
        public Action Callback { get; private set; }
        public Action<string> StringCallback { get; private set; }

        public static CheatElementSettings ButtonSettings(string name, Action callback, 
            CheatTabType tabType = CheatTabType.Other)
        {
            return new CheatElementSettings
            {
                Type = CheatElementType.CheatButton,
                TabType = tabType,
                Name = name,
                Callback = callback
            };
        }

        public static CheatElementSettings InputButtonSettings(string name, Action<string> callback, string inputText,
            CheatTabType tabType = CheatTabType.Other)
        {
            return new CheatElementSettings
            {
                Type = CheatElementType.CheatInputButton,
                TabType = tabType,
                Name = name,
                StringCallback = callback,
                InputText = inputText
            };
        }
        
        /// <summary>
        /// Output settings carry no name. All three factories put the element on the Other tab
        /// unless told otherwise.
        /// </summary>
        public static CheatElementSettings OutputSettings(Func<string> textGetter,
            CheatTabType tabType = CheatTabType.Other)
        {
            return new CheatElementSettings
            {
                Type = CheatElementType.CheatOutput,
                TabType = tabType,
                TextFunc = textGetter
            };
        }
    }
}
