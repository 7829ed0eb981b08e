using UnityEngine;

public class LayerOrderSetter : MonoBehaviour
{
    [SerializeField] private int m_layer;

    private void Start()
    {
        // Needs a Renderer on the same object. The order is applied once, so later edits to
        // m_layer have no effect.
        GetComponent<Renderer>().sortingOrder = m_layer;
    }
}
