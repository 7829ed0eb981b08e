using System.Collections;

namespace Generics
{
    /// <summary>
    /// Base of the custom yield instructions: the coroutine keeps waiting while MoveNext returns
    /// true, one call per frame.
    /// </summary>
    public abstract class CustomEnumerator : IEnumerator
    {
        public object Current => null;

        public abstract bool MoveNext();

        public virtual void Reset()
        {
        }
    }
}
