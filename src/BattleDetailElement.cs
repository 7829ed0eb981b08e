/*
 * Fills one battle-summary row from a RetentionBattleData record, then plays its win or lose
 * animation after a delay. Animate looks up both ships in the injected blueprint database and
 * hands the timing to a coroutine. HideWin and HideLose play the matching hide states.
 */
using System.Collections;
using Data;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

public class BattleDetailElement : MonoBehaviour
{
    [SerializeField]
    private Graphic _graphic;
    [SerializeField]
    private Text _playerName;
    [SerializeField]
    private Text _playerShip;
    [SerializeField]
    private Text _enemyName;
    [SerializeField]
    private Text _enemyShip;
    [SerializeField]
    private Text _gain;
    [SerializeField]
    private Color _winColor;
    [SerializeField]
    private Color _loseColor;
    [SerializeField]
    private Animator _animator;

    [Inject] private readonly BlueprintDatabase _blueprintDatabase;
    [Inject] private readonly PlayerData _player;
    [Inject] private readonly Shipyard _shipyard;

    internal void Animate(RetentionBattleData data, float delay)
    {
        _graphic.color = data.result ? _winColor : _loseColor;

        // The enemy ship comes straight from the record's blueprint. The player's ship is found
        // through the slot number, so it shows whatever blueprint that slot holds now.
        var enemyShip = _blueprintDatabase.GetBlueprint(data.blueprint);
        _enemyName.text = _player.GetRandomEnemyName();
        _enemyShip.text = enemyShip.GetLocalizedFullName(" ");

        var playerShip = _blueprintDatabase.GetBlueprint(_shipyard.GetSlotData(data.slot).Blueprint);
        _playerName.text = _player.Nickname;
        _playerShip.text = playerShip.GetLocalizedFullName(" ");

        // The gain text is written only for wins; after a loss _gain keeps whatever text it
        // already had.
        if ( data.result )
        {
            _gain.text = Utils.StringUtil.DotFormat(data.rewardMoney);
            StartCoroutine(AnimateElement("BattleDetailBoxWin", delay));
        }
        else
        {
            StartCoroutine(AnimateElement("BattleDetailBoxLose", delay));
        }
    }

    /// <summary>
    /// Waits the given number of seconds, then plays the shared box state followed by the
    /// result-specific state.
    /// </summary>
    private IEnumerator AnimateElement(string animationName, float delay)
    {
        yield return new WaitForSeconds(delay);
        _animator.Play("BattleDetailBox");
        _animator.Play(animationName);
    }

    /// <summary>
    /// Called by name from outside code. It plays on the Animator found on this GameObject at call
    /// time.
    /// </summary>
    [UsedImplicitly]
    public void HideWin()
    {
        GetComponent<Animator>().Play("BattleDetailBoxWinHide");
    }
    [UsedImplicitly]
    public void HideLose()
    {
        GetComponent<Animator>().Play("BattleDetailBoxLoseHide");
    }
}
