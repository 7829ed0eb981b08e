/*
 * Finder that ignores conditions, parent and the inactive flag and returns the instance it was
 * constructed with on every call.
 */
using UnityEngine;


namespace IntegrationTests.Finders
{
    sealed public class FakeFinder<T> : AbstractFinder<T> where T : Object
    {
        private readonly T _fakeInstance;


        public FakeFinder(T fakeInstance) : base()
        {
            _fakeInstance = fakeInstance;
        }

        public override T Find(bool includeInactive = false)
        {
            return _fakeInstance;
        }
    }
}
