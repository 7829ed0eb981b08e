/*
 * Builds a flat fan-shaped band mesh on the XZ plane, centred on the object's forward direction
 * and reaching _angleFov degrees to each side, between _distMin and _distMax from the origin.
 * Start allocates the mesh with upward normals and zero UVs, attaches it to _meshFilter and calls
 * CalculateMesh, which fills one quad per slice. CalculateMesh runs only from Start, so values
 * from SetProperties shape the mesh only if they are set before Start.
 */
using UnityEngine;

public class AffectedArea : MonoBehaviour
{
    [SerializeField]
    private int _quality = 15;
    [SerializeField]
    private float _angleFov = 40.0f;
    [SerializeField]
    private float _distMin = 5.0f;
    [SerializeField]
    private float _distMax = 15.0f;

    [SerializeField]
    private MeshFilter _meshFilter;

    private Mesh _mesh;

    private void Start()
    {
        // The vertex count stays 4 * _quality here and in CalculateMesh, so the normals and UVs
        // assigned below keep matching the vertex array.
        _mesh = new Mesh
        {
            vertices = new Vector3[4 * _quality],
            triangles = new int[6 * _quality]
        };

        var normals = new Vector3[4 * _quality];
        var uvs = new Vector2[4 * _quality];

        for (var i = 0; i < uvs.Length; i++)
        {
            uvs[i] = new Vector2(0, 0);
        }

        for (var i = 0; i < normals.Length; i++)
        {
            normals[i] = new Vector3(0, 1, 0);
        }

        _mesh.uv = uvs;
        _mesh.normals = normals;
        _meshFilter.mesh = _mesh;

        CalculateMesh();
    }

    public void SetEnabled(bool enable)
    {
        gameObject.SetActive(enable);
    }

    public bool IsEnabled()
    {
        return gameObject.activeSelf;
    }

    public void SetProperties(float angle, float distMin, float distMax)
    {
        _angleFov = angle;
        _distMax = distMax;
        _distMin = distMin;
        // Scales the slice count from its current value by angle / 45, e.g. 15 at angle 90 gives
        // 30; repeated calls compound.
        _quality = (int) (_quality * angle / 45);
    }

    private void CalculateMesh()
    {
        var initialAngle = GetEnemyAngle();
        var startAngle = initialAngle - _angleFov;
        var endAngle = initialAngle + _angleFov;

        // The fan spans 2 * _angleFov degrees; with the defaults, 80 / 15 gives about 5.33 degrees
        // per slice.
        var takeAngle = (endAngle - startAngle) / _quality;
        var itAngle0 = startAngle;
        var itAngle1 = startAngle + takeAngle;

        var vertices = new Vector3[4 * _quality];
        var triangles = new int[6 * _quality];

        for (var i = 0; i < _quality; i++)
        {
            var pos0 = new Vector3(Mathf.Sin(Mathf.Deg2Rad * itAngle0), 0, Mathf.Cos(Mathf.Deg2Rad * itAngle0));
            var pos1 = new Vector3(Mathf.Sin(Mathf.Deg2Rad * itAngle1), 0, Mathf.Cos(Mathf.Deg2Rad * itAngle1));

            var pos0Min = pos0 * _distMin;
            var pos0Max = pos0 * _distMax;

            var pos1Min = pos1 * _distMin;
            var pos1Max = pos1 * _distMax;

            // Each slice owns four vertices (inner and outer on one edge, then outer and inner on
            // the next), joined by two triangles that share t0 and t2.
            var t0 = 4 * i + 0;
            var t1 = 4 * i + 1;
            var t2 = 4 * i + 2;
            var t3 = 4 * i + 3;

            vertices[t0] = pos0Min;
            vertices[t1] = pos0Max;
            vertices[t2] = pos1Max;
            vertices[t3] = pos1Min;

            triangles[6 * i + 0] = t0;
            triangles[6 * i + 1] = t1;
            triangles[6 * i + 2] = t2;

            triangles[6 * i + 3] = t2;
            triangles[6 * i + 4] = t3;
            triangles[6 * i + 5] = t0;
            
            itAngle0 += takeAngle;
            itAngle1 += takeAngle;
        }

        _mesh.vertices = vertices;
        _mesh.triangles = triangles;
        _mesh.RecalculateBounds();
    }

    private float GetEnemyAngle()
    {
        // Turns the forward vector into degrees from +Z toward +X, matching the Sin/Cos order
        // above; forward (0,0,1) gives 90 - 90 = 0.
        return 90 - Mathf.Rad2Deg * Mathf.Atan2(transform.forward.z, transform.forward.x);
    }
}
