/*
 * Moves an orthographic camera so that it keeps all ships given to SetShips in view. Each Update
 * builds a box around the ships, padded by sprite size plus a fixed and a temporary margin. It
 * then eases the camera size toward fitting that box and eases its position toward the ships' mean
 * position. BumpZoom grows the temporary margin, which decays back to zero.
 */
using UnityEngine;

public class BattleCameraController : NonPersistentSingleton<BattleCameraController>
{
    private const float MinSize = 20;
    private const float Margin = 15f;
    
    [SerializeField]
    private GameObject m_backgroundSprite;
    
    private Ship[] _trackingShips;
    private float _screenRatio;
    private Vector2 _currentMin;
    private Vector2 _currentMax;
    private float _tempMargin = 0;

    private Camera _camera;
    private Vector3 _center;
    private float _cameraZoomSpeed = 0.0f;
    private Vector3 _cameraVelocity = Vector3.zero;
    private Transform _transform;

    protected override void Awake()
    {
        base.Awake();

        _transform = GetComponent<Transform>();
        _screenRatio = (float) Screen.width / Screen.height;
        _camera = GetComponent<Camera>();
    }

    public void SetShips(params Ship[] ships)
    {
        _trackingShips = ships;
    }
    
    private void Update()
    {
        if (_trackingShips == null || _trackingShips.Length == 0 || _trackingShips[0] == null)
            return;
        
        // The margin shrinks by 5 units per second, so one second of BumpZoom calls (about 25)
        // fades in about five seconds.
        _tempMargin -= Time.deltaTime * 5;
        if (_tempMargin < 0)
            _tempMargin = 0;

        var min = new Vector2(float.MaxValue, float.MaxValue);
        var max = new Vector2(float.MinValue, float.MinValue);
        var position = Vector3.zero;

        foreach (var ship in _trackingShips)
        {
            var bounds = new Bounds();

            if (ship.SpriteRenderer.sprite != null)
                bounds = ship.SpriteRenderer.sprite.bounds;

            // Padding uses the smaller sprite side: a 4 x 6 sprite with no temporary margin gives
            // (4 + 15) / 2 = 9.5 per side; a ship without a sprite gets only the margins.
            var maxRadius = Mathf.Min(bounds.size.x, bounds.size.y);
            maxRadius += Margin + _tempMargin;
            maxRadius /= 2;

            var checkMin = ship.Transform.position.x - maxRadius;
            var checkMin1 = ship.Transform.position.y - maxRadius;
            var checkMax = ship.Transform.position.x + maxRadius;
            var checkMax1 = ship.Transform.position.y + maxRadius;

            if (_trackingShips.Length == 1)
            {
                // For a lone ship, one second of travel is added to both corners, which widens the
                // box toward its heading.
                var velocity = ship.Rigidbody2D.velocity;
                var point0 = new Vector2(checkMin, checkMin1) + velocity;
                var point1 = new Vector2(checkMax, checkMax1) + velocity;

                checkMin = Mathf.Min(point0.x, checkMin);
                checkMin1 = Mathf.Min(point0.y, checkMin1);

                checkMax = Mathf.Max(point1.x, checkMax);
                checkMax1 = Mathf.Max(point1.y, checkMax1);
            }
            
            if (checkMin < min.x)
                min.x = checkMin;

            if (checkMin1 < min.y)
                min.y = checkMin1;

            if (checkMax > max.x)
                max.x = checkMax;

            if (checkMax1 > max.y)
                max.y = checkMax1;
            
            position += ship.Transform.position;
        }

        _currentMin = min;
        _currentMax = max;
        
        // The target is the mean position, not the box centre, so the velocity stretch changes the
        // zoom but not the aim.
        _center = position / _trackingShips.Length;
        _center.z = -10;

        DebugRect(_currentMin, _currentMax, new Color(1f, 1f, 1f, 0.9f));

        var cameraSize = CalculateCameraSize(_currentMin, _currentMax);

        cameraSize = Mathf.Max(cameraSize, MinSize);
        _camera.orthographicSize = Mathf.SmoothDamp(_camera.orthographicSize, cameraSize, ref _cameraZoomSpeed, 0.35f);
        var bgScale = _camera.orthographicSize * 0.045f;
        m_backgroundSprite.transform.localScale = new Vector3(bgScale, bgScale, 1);

        _transform.position = Vector3.SmoothDamp(_transform.position, _center, ref _cameraVelocity, 0.35f);
    }

    private float CalculateCameraSize(Vector2 min, Vector2 max)
    {
        // Width is divided by the aspect ratio so both axes compare as heights: a 40 x 20 box at
        // 16:9 gives 22.5 against 20, so a size of 11.25, which the MinSize clamp raises to 20.
        var x = (max.x - min.x) / _screenRatio;
        var y = (max.y - min.y);

        var value = x > y ? x : y;

        return value / 2f;
    }

    private void DebugRect(Vector2 min, Vector2 max, Color color)
    {
    }

    internal void BumpZoom()
    {
        _tempMargin += Time.deltaTime * 25;
    }
}
