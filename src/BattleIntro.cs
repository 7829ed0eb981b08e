/*
 * Fills the pre-battle intro with both ships' sprites, normal maps, scales and names, holds it for
 * four seconds, then removes the intro and its world animator and reports the tutorial battle as
 * shown. All of this happens in the Init coroutine, which a caller must run once both opponents'
 * data is ready.
 */
using System.Collections;
using Battle;
using Data;
using UI;
using UnityEngine;
using UnityEngine.UI;

public class BattleIntro : NonPersistentSingleton<BattleIntro>
{
    [SerializeField] private Animator m_worldAnimator = null;
    [SerializeField] private SpriteRenderer m_enemySprite = null;
    [SerializeField] private SpriteRenderer m_playerSprite = null;
    [SerializeField] private Text m_enemyNameText = null;
    [SerializeField] private Text m_playerNameText = null;

    public IEnumerator Init(OpponentData player, OpponentData enemy)
    {
        var playerBlueprint = CustomScriptableObject<BlueprintDatabase>.Instance.GetBlueprint(player.Ship.Main.Blueprint);
        var enemyBlueprint = CustomScriptableObject<BlueprintDatabase>.Instance.GetBlueprint(enemy.Ship.Main.Blueprint);
        var enemyFlip = ShipSpriteCache.Load(enemyBlueprint.name);
        var enemyFlipNormal = ShipSpriteCache.LoadNormal(enemyBlueprint.name);
        var playerFlip = ShipSpriteCache.Load(playerBlueprint.name);
        var playerFlipNormal = ShipSpriteCache.LoadNormal(playerBlueprint.name);
        m_playerSprite.sprite = playerFlip;
        // Reading material gives this renderer its own material instance, so setting the normal
        // map here does not touch other renderers that use the shared material.
        m_playerSprite.material.SetTexture("_BumpMap", playerFlipNormal);

        m_enemySprite.sprite = enemyFlip;
        m_enemySprite.material.SetTexture("_BumpMap", enemyFlipNormal);

        var enemyScale = ShipSpriteCache.GetShipGraphicScale(enemyBlueprint.name);
        var playerScale = ShipSpriteCache.GetShipGraphicScale(playerBlueprint.name);
        m_playerSprite.transform.localScale = playerScale;
        m_enemySprite.transform.localScale = enemyScale;
        m_enemyNameText.text = enemy.PlayerName;
        m_playerNameText.text = player.PlayerName;
        yield return new WaitForSeconds(4f);
        // Destroy takes effect at the end of the frame, so the tracker call below still runs after
        // both objects are scheduled for removal.
        Destroy(m_worldAnimator.gameObject);
        Destroy(gameObject);
        var trackerManager = BehaviourSingleton<TrackerManager>.Instance;
        if (trackerManager != null)
        {
            trackerManager.SendTutorialBattleShow();
        }
    }
}
