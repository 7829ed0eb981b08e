/*
 * Models a destructible shield that loses health to armor-reduced damage and regrows it from a
 * limited budget after a quiet delay, while driving a four-point hit-flash shader. Before
 * StartBattle, Update shows a translucent build look. After it, the battle sprite, material and
 * color return and every frame fades the flash points. TakeDamage restarts the regeneration delay.
 * At zero health it either disables the whole object, when no budget is left, or only switches the
 * shield off until regeneration revives it through ShieldActive.
 */
using UnityEngine;

public class EnergyShield : DestryoableObject
{
    public int Side { get; private set; }
    public int Armor { get; private set; }

    public float Health { get; private set; }

    public bool Powered { get; set; } = true;

    [SerializeField] private float _shieldVisibleTime = 0.6f;

    private const float FLASH_AMOUNT = 1.0f;
    private const float HIT_FLASH_AMOUNT = 0.9f;
    private const int SHADER_POINTS = 4;

    /// <summary>
    /// Strength of each flash point, kept equal to the material's R property by SetShaderAmount so
    /// fading never reads the material.
    /// </summary>
    private readonly float[] _amounts = new float[SHADER_POINTS];
    private readonly int[] _keysX = new int[SHADER_POINTS];
    private readonly int[] _keysY = new int[SHADER_POINTS];
    private readonly int[] _keysR = new int[SHADER_POINTS];
    private readonly int _keyUsed = Shader.PropertyToID("_PointsUsed");
    /// <summary>
    /// Next point FlashPosition writes; it cycles 1, 2, 3, 0 and back, so each new hit reuses the
    /// oldest point.
    /// </summary>
    private int _shaderIndex = 1;

    private bool _isActive = false;

    private bool _battleStarted;

    private float _regenerationDelay = 3.0f;

    private float _delayLeft;
    private float _maxHealth;
    /// <summary>
    /// Total health still regenerable; each regen step subtracts what it adds, so regeneration ends
    /// for good once this reaches zero.
    /// </summary>
    private float _maxRegen;
    private float _regenSpeed;
    

    [SerializeField] private Material _buildMaterial;
    [SerializeField] private Sprite _buildSprite;

    private Material _material;
    private Sprite _battleSprite;
    private Color _battleColor;

    private Collider2D _collider;
    private SpriteRenderer _renderer;

    public float ExplosiveDmgMultiplier { get; set; }

    private void Awake()
    {
        for( int i = 0; i < SHADER_POINTS; i++ )
        {
            // Property IDs for _Point1X through _Point4R are looked up once, so per-frame SetFloat
            // calls need no name lookup.
            _keysX[i] = Shader.PropertyToID( $"_Point{i + 1}X" );
            _keysY[i] = Shader.PropertyToID( $"_Point{i + 1}Y" );
            _keysR[i] = Shader.PropertyToID( $"_Point{i + 1}R" );
        }

        _delayLeft = _regenerationDelay;

        _renderer = GetComponent<SpriteRenderer>();
        _collider = GetComponent<Collider2D>();

        // A material copy keeps this shield's point values from changing other renderers that
        // share the original.
        _renderer.material = Instantiate(_renderer.material);
        _material = _renderer.material;
        // The prefab's sprite, color and material are the battle look that StartBattle restores
        // after Update has swapped in the build look.
        _battleSprite = _renderer.sprite;
        _battleColor = _renderer.color;
    }

    private void Update()
    {
        if (!_battleStarted)
        {
            _renderer.sprite = _buildSprite;
            _renderer.material = _buildMaterial;
            _renderer.color = new Color(1, 1, 1, 0.3f);
        }
        else
        {
            UpdateShader();
        }

        // Regeneration needs a started battle, power, missing health and budget left; the delay
        // counts down first, and TakeDamage restarts it.
        if (_battleStarted && Powered && Health < _maxHealth && _maxRegen > 0)
        {
            if (_delayLeft > 0)
            {
                _delayLeft -= Time.deltaTime;
            }
            else
            {
                // Each frame's gain is capped by the remaining budget: speed 5 over 0.02 s gives
                // 0.1, but only 0.05 is added when 0.05 budget remains.
                var deltaHealth = Mathf.Min(_maxRegen, _regenSpeed * Time.deltaTime);

                Health += deltaHealth;
                _maxRegen -= deltaHealth;

                // A shield switched off by damage comes back once regeneration lifts health above
                // zero.
                if(Health > 0)
                    ShieldActive(true);
            }
        }
    }

    public void SetSide( int side )
    {
        // The physics layer is the side offset by two, so side 0 uses layer 2 and side 1 uses
        // layer 3.
        gameObject.layer = side + 2;
        Side = side;
    }

    public void SetShieldStats(float health, float maxRegen, float regenSpeed, float regenDelay, int armor)
    {
        // The given health becomes both current and maximum health; maxRegen is a total budget,
        // not a rate.
        Health = health;
        _maxHealth = Health;
        _maxRegen = maxRegen;
        _regenSpeed = regenSpeed;
        _regenerationDelay = regenDelay;
        Armor = armor;
    }
    
    public override void TakeDamage(float dmg, bool armorFromDps = false, float dps = 0f, bool isLaser = false, bool isExplosive = false )
    {
        // Damage is scaled by the battle multiplier, armor is then subtracted and clamped at zero,
        // and explosive damage is scaled last: 10 at multiplier 1.5 is 15, minus armor 4 is 11,
        // and doubled by an explosive multiplier of 2 is 22.
        var dmg2 = dmg * BehaviourSingleton<BattleManager>.Instance.DamageMultiplier;
        var dps2 = dps * BehaviourSingleton<BattleManager>.Instance.DamageMultiplier;
        
        _delayLeft = _regenerationDelay;
        var realDmg = Mathf.Max(0f,dmg2 - Armor);
        if (isExplosive)
        {
            realDmg *= ExplosiveDmgMultiplier;
        }
        Health -= realDmg;
        base.TakeDamage(realDmg, armorFromDps, dps2, isLaser, isExplosive);
        if ( Health <= 0f )
        {
            // With no budget left the object is disabled outright; otherwise only the shield
            // switches off, so Update can revive it.
            if( _maxRegen <= 0 )
                gameObject.SetActive( false );
            else
                ShieldActive(false);
        }
    }

    private void UpdateShader( )
    {
        var usedPoints = 0f;

        if (_battleStarted)
        {
            for (int i = 0; i < SHADER_POINTS; i++)
            {
                if (GetShaderAmount(i) > 0)
                    usedPoints++;
            }

            // The shader always gets at least one point, even when every strength is zero; the
            // count is taken before this frame's fade.
            if (usedPoints < 1) usedPoints = 1;

            _renderer.material.SetFloat(_keyUsed, usedPoints);

            for (int i = 0; i < SHADER_POINTS; i++)
            {
                var amount = GetShaderAmount(i);

                // An active shield loses one unit of strength per _shieldVisibleTime seconds, so a
                // 0.9 hit flash lasts 0.54 s at 0.6; an inactive one loses one unit per second.
                if (_isActive)
                    amount -= Time.deltaTime / _shieldVisibleTime;
                else
                    amount -= Time.deltaTime;

                if (amount < 0f)
                    amount = 0f;

                SetShaderAmount(i, amount);
            }
        }
    }
    
    public void Flash( float amount = FLASH_AMOUNT )
    {
        _renderer.material.SetFloat( _keyUsed, SHADER_POINTS );

        for( int i = 0; i < SHADER_POINTS; i++ )
        {
            // The points sit on the edges of the unit square: i = 0 gives (1, 0.5), 1 gives (0.5,
            // 1), 2 gives (0, 0.5) and 3 gives (0.5, 0).
            var radians = i * Mathf.PI * 0.5f;
            var position = new Vector2( ( 1.0f + Mathf.Cos( radians ) ) * 0.5f, ( 1.0f + Mathf.Sin( radians ) ) * 0.5f );
            SetShaderPosition( i, position );
            SetShaderAmount( i, amount );
        }
    }

    public void ShieldActive(bool value)
    {
        // The early return compares the requested value, and only afterwards does negative health
        // force it to false; exactly zero health does not force it off.
        if (_isActive == value)
            return;

        if (Health < 0f)
            value = false;

        _isActive = value;

        _collider.enabled = value;
    }

    public void FlashPosition( Vector2 pos )
    {
        // The hit point is moved into local space and shifted by 0.5, so a local square from -0.5
        // to 0.5 maps to 0 to 1; local (0.3, -0.7) becomes (0.8, 0) after clamping.
        pos = transform.InverseTransformPoint(pos);
        pos.x += 0.5f;
        pos.y += 0.5f;
        pos.x = Mathf.Clamp( pos.x, 0.0f, 1.0f );
        pos.y = Mathf.Clamp( pos.y, 0.0f, 1.0f );
        SetShaderPosition( _shaderIndex, pos );
        SetShaderAmount( _shaderIndex, HIT_FLASH_AMOUNT );
        ++_shaderIndex;
        _shaderIndex = ( _shaderIndex >= SHADER_POINTS ) ? 0 : _shaderIndex;
    }
    
    private float GetShaderAmount( int i )
    {
        return _amounts[i];
    }

    private Vector2 GetShaderPosition( int i )
    {
        var x = _material.GetFloat( _keysX[i] );
        var y = _material.GetFloat( _keysY[i] );
        return new Vector2( x, y );
    }

    private void SetShaderAmount( int i, float r )
    {
        _amounts[i] = r;
        _material.SetFloat( _keysR[i], r );
    }

    private void SetShaderPosition( int i, Vector2 pos )
    {
        _material.SetFloat( _keysX[i], pos.x );
        _material.SetFloat( _keysY[i], pos.y );
    }

    public void StartBattle()
    {
        _battleStarted = true;

        _renderer.sprite = _battleSprite;
        _renderer.material = _material;
        _renderer.color = _battleColor;

        // A zero-strength Flash puts all four points back at their edge positions and clears any
        // strength left from before the battle.
        Flash(0f);
    }
}
