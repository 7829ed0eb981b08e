/*
 * Drags the pointer from the screen centre of one found component to the centre of another,
 * optionally shifted by an offset. Finders resolve both ends when the step runs, and each end must
 * exist and be active and enabled. Their hierarchy names feed the step's description. The setters
 * return the step so calls can be chained, and subclasses check the result by overriding
 * AssertDrop.
 */
using System.Collections;
using Extensions;
using IntegrationTests.Finders;
using NUnit.Framework;
using UnityEngine;

namespace IntegrationTests.Steps
{
    public class DragDropStep<T1, T2> : TestStep where T1 : MonoBehaviour where T2 : MonoBehaviour
    {
        private readonly IFinder<T1> _finder1;
        private readonly IFinder<T2> _finder2;
        private readonly float _time;
        private bool _isSpeedBased;
        /// <summary>
        /// Screen-space shift added to the destination centre: a centre of (100, 200) with an
        /// offset of (0, -50) drops at (100, 150).
        /// </summary>
        protected Vector2 TargetOffset;
        protected T1 Source { get; private set; }
        protected T2 Destination { get; private set; }
        private string _sourceName = "N/A";
        private string _destName = "N/A";

        public DragDropStep(IFinder<T1> finder1, IFinder<T2> finder2, float time = 0.25f)
        {
            _finder1 = finder1;
            _finder2 = finder2;
            _time = time;
        }

        public DragDropStep<T1, T2> SetSpeedBased(bool speedBased)
        {
            _isSpeedBased = speedBased;
            return this;
        }

        public DragDropStep<T1, T2> SetTargetOffset(Vector2 targetOffset)
        {
            TargetOffset = targetOffset;
            return this;
        }

        protected override IEnumerator InternalExecute()
        {
            Source = _finder1.Find(this);
            Destination = _finder2.Find(this, 1);
            Assert.IsTrue(Source != null, LocalAssertMessage("Drag source not found!"));
            // Each name is recorded as soon as its end passes the null check, so a missing
            // destination gives a message with the source name and 'N/A' for the destination.
            _sourceName = Source.gameObject.GetHierarchy();
            Assert.IsTrue(Source.isActiveAndEnabled, LocalAssertMessage("Drag source is disabled!"));
            Assert.IsTrue(Destination != null, LocalAssertMessage("Drag destination not found!"));
            _destName = Destination.gameObject.GetHierarchy();
            Assert.IsTrue(Destination.isActiveAndEnabled, LocalAssertMessage("Drag destination is disabled!"));
            var sourcePosition = Utils.PointerHelper.GetScreenCoordinatesOfCenter(Source.GetComponent<Transform>());
            var targetPos = Utils.PointerHelper.GetScreenCoordinatesOfCenter(Destination.GetComponent<Transform>());
            targetPos += TargetOffset;
            yield return TestInput.DragDropSimulation(sourcePosition, targetPos, _time, _isSpeedBased);
            AssertDrop();
        }

        protected override string InternalParams => "from '" + _sourceName + "' to '" + _destName + "'";

        /// <summary>
        /// Runs after the drag simulation ends, while Source and Destination are still set.
        /// </summary>
        protected virtual void AssertDrop()
        {
        }
    }
}
