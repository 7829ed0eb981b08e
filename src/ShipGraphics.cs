/*
 * Builds and tears down a ship's visuals: its sprite graphic with optional mod pieces, and an
 * outline made of offset sprite copies. LoadGraphics must run before LoadOutline, because the
 * outline copies the loaded sprite and mod sprites and is parented to them. Mod pieces map to bits
 * of the ship's mod mask by their order among the graphic's children. The three outline materials
 * are static and shared by every instance.
 */
using System.Collections.Generic;
using Data;
using UnityEngine;
using Extensions;
 using ShipBuilding;

[RequireComponent(typeof(Ship))]
public class ShipGraphics : MonoBehaviour
{
    const float ShipOutlineZ = 1f;
    static Material _friendMaterial;
    static Material _enemyMaterial;
    static Material _enemySpecialMaterial;

    private readonly List<GameObject> _outlines = new List<GameObject>();
    private readonly List<ShipMod> _mods = new List<ShipMod>();
    
    [SerializeField] Material _outlineMaterial;
    Ship _ship;
    Sprite _sprite;
    Camera _camera;

    int Mods => _ship.Mods;
    Blueprint Blueprint => _ship.Blueprint;

    public SpriteRenderer SpriteRenderer { get; private set; }

    void Awake()
    {
        _ship = GetComponent<Ship>();
        _camera = Camera.main;
        
        // The materials are built once, from the first instance to wake, and reused by later
        // instances.
        if (_enemyMaterial == null || _friendMaterial == null)
        {
            ShipVisualSettings settings = Settings.Instance.VisualSettings.Ship;
            _enemyMaterial = Instantiate(_outlineMaterial);
            _enemyMaterial.color = settings.EnemyGlowColor;
            _friendMaterial = Instantiate(_outlineMaterial);
            _friendMaterial.color = settings.FriendGlowColor;
            _enemySpecialMaterial = Instantiate(_outlineMaterial);
            _enemySpecialMaterial.color = settings.SpecialColor;
        }
    }

    public void LoadGraphics()
    {
        var graphics = ShipSpriteCache.InstantiateShipGraphic(Blueprint.name, transform);
        graphics.transform.localPosition = Blueprint.shipGraphicOffset;
        graphics.transform.SetAsFirstSibling();
        graphics.gameObject.layer = gameObject.layer;
        SpriteRenderer = graphics;
        _sprite = graphics.sprite;
        
        _mods.Clear();
        // Includes inactive children so every mod is found whatever its current state; index i
        // then pairs with bit i of the mask.
        var mods = graphics.GetComponentsInChildren<ShipMod>(true);
        for (var i = 0; i < mods.Length; i++)
        {
            mods[i].gameObject.SetActive(Mods.HasBit(i));
            mods[i].gameObject.layer = gameObject.layer;
            // Only direct children of each mod get the ship's layer.
            foreach (Transform cell in mods[i].transform)
            {
                cell.gameObject.layer = gameObject.layer;
            }
            _mods.Add(mods[i]);
        }
    }

    public void UnloadGraphics()
    {
        // Base outlines are parented to the graphic and go with it; the lists are only cleared
        // here.
        if (SpriteRenderer != null)
            Destroy(SpriteRenderer.gameObject);
        _mods.Clear();
        _outlines.Clear();
    }

    public void LoadOutline()
    {
        Material mat;

        // Friendly ships get the friend colour; enemies get the special colour when flagged
        // special, and the enemy colour otherwise.
        if (_ship.Side == BattleManager.FriendSide)
            mat = _friendMaterial;
        else
            mat = _ship.IsSpecial ? _enemySpecialMaterial : _enemyMaterial;

        // Eight copies, each passing its index from 1 to 8 to OutlineOrthoOffset.
        for (var i = 1; i <= 8; i++)
        {
            var obj = new GameObject($"Outline${i}");
            var spRenderer = obj.AddComponent<SpriteRenderer>();
            obj.AddComponent<OutlineOrthoOffset>().Init(i, ShipOutlineZ, _camera);
            spRenderer.sprite = _sprite;
            spRenderer.sharedMaterial = mat;
            spRenderer.sortingOrder = 1;

            obj.transform.SetParent(SpriteRenderer.transform, false);
            _outlines.Add(obj);
        }

        // Inactive mods get no outline. Each active mod adds eight copies per sprite, so two
        // active mods with three sprites each add 48 objects to the 8 base ones.
        for (var j = 0; j < _mods.Count; j++)
        {
            if (!Mods.HasBit(j))
                continue;

            var mod = _mods[j];

            for (var i = 1; i <= 8; i++)
            {
                var modSprites = mod.GetSprites();
                for (var index = 0; index < modSprites.Length; index++)
                {
                    var m = modSprites[index];
                    var obj = new GameObject($"OutlineMod{j + 1}#{i}");
                    var spRenderer = obj.AddComponent<SpriteRenderer>();
                    obj.AddComponent<OutlineOrthoOffset>().Init(i, ShipOutlineZ, _camera);
                    spRenderer.sprite = m.sprite;
                    spRenderer.sharedMaterial = mat;
                    spRenderer.sortingOrder = 1;

                    obj.transform.SetParent(m.transform, false);
                    _outlines.Add(obj);
                }
            }
        }
    }

    public void UnloadOutline()
    {
        foreach (var o in _outlines)
        {
            Destroy(o);
        }

        _outlines.Clear();
    }

    /// <summary>
    /// Toggles mod pieces by bit; outlines already built are left unchanged.
    /// </summary>
    public void SetModMask(int mask)
    {
        for (var i = 0; i < _mods.Count; i++)
        {
            _mods[i].gameObject.SetActive(mask.HasBit(i));
        }
    }
}
