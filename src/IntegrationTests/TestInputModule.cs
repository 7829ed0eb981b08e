/*
 * Input module that makes sure a TestInput component is on the same GameObject and installs it as
 * m_InputOverride, so pointer handling reads input from TestInput.
 */
using IO;
using UnityEngine.EventSystems;

namespace IntegrationTests
{
    public class TestInputModule : CustomInputModule
    {
        /// <summary>
        /// Custom input module with TestInput component
        /// Singleton
        /// </summary>
        public static TestInputModule Instance { get; private set; }

        protected override void Awake()
        {
            Instance = this;
            base.Awake();
            var input = GetComponent<TestInput>();
            if (input == null)
            {
                input = gameObject.AddComponent<TestInput>();
            }

            m_InputOverride = input;
        }

        /// <summary>
        /// Returns the left-button event data for pointer id 0 from GetMousePointerEventData, whose
        /// state is built from TestInput.
        /// </summary>
        public PointerInputModule.MouseButtonEventData GetMState()
        {
            var state = GetMousePointerEventData(0);
            return state.GetButtonState(PointerEventData.InputButton.Left).eventData;
        }
    }
}
