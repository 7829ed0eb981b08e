/*
 * Unity asset that holds the class battle settings and can be created from the editor's asset
 * menu.
 */
using UnityEngine;

namespace Data.Matchmaking
{
    [CreateAssetMenu(fileName = "ClassBattlesSettings", menuName = "Scriptable Objects/ClassBattlesSettings")]
    public class ClassBattlesAsset : AssetWrapper<ClassBattlesSettings>
    {
    }
}
