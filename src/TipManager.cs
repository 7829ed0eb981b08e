using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Utils.Localization;

/// <summary>
/// Picks a localized tip after a lost battle: one of the tips set for the category of the module
/// that dealt the killing blow, or a general tip (%TIP_1% .. %TIP_n%) when none is set.
/// </summary>
public class TipManager : NonPersistentSingleton<TipManager>
{
    [Serializable]
    public class CategoryTips
    {
        public ModuleCategories Category;
        public string[] Tips = new string[0];
    }

    [SerializeField] private List<CategoryTips> _categoryTips = new List<CategoryTips>();

    public string GetTip(ModuleCategories category)
    {
        var tips = _categoryTips
            .Where(x => x != null && x.Tips != null && (x.Category & category) != 0)
            .SelectMany(x => x.Tips)
            .Where(x => !string.IsNullOrEmpty(x))
            .ToList();

        var localizer = BehaviourSingleton<Localizer>.Instance;
        // The general tips are as many as the default locale holds keys %TIP_1%, %TIP_2%, ...
        var generalTipCount = 0;
        while (localizer != null && localizer.ConvertDefault(GeneralTip(generalTipCount + 1)) != GeneralTip(generalTipCount + 1))
        {
            generalTipCount++;
        }

        var key = tips.Count > 0
            ? tips[UnityEngine.Random.Range(0, tips.Count)]
            : GeneralTip(UnityEngine.Random.Range(1, generalTipCount + 1));

        return localizer != null ? localizer.Convert(key) : key;
    }

    private static string GeneralTip(int number)
    {
        return $"%TIP_{number}%";
    }
}
