/*
 * Static factories that build finders for the integration tests. GameObject and Mono look objects
 * up by hierarchy path or mask. The other factories build MonoFinders that scan every loaded
 * component of a type and keep the first one whose predicate holds. Those predicates come from
 * Conditions or are written inline: tutorial placeholders by id, ship categories by class, ship
 * cells by module flag and emptiness. Each call returns a new finder, and nothing is searched
 * until its Find runs.
 */
using UI;
using UI.TechTree;
using UnityEngine;
using Data;
using JetBrains.Annotations;
using Tutorial;


namespace IntegrationTests.Finders
{
    static public class Finder
    {
        [NotNull]
        static public GameObjectFinder GameObject([NotNull] string mask, bool assert = true)
        {
            return new GameObjectFinder(mask, assert);
        }

        [NotNull]
        static public MonoFinder<T> Mono<T>(string path) where T : MonoBehaviour
        {
            // Mono wraps an asserting GameObject(path) finder, so a missing object fails the test
            // inside GameObjectFinder before GetComponent is tried.
            return new MonoFinder<T>(GameObject(path));
        }

        [NotNull]
        static public MonoFinder<ModuleButton> ModuleButton(string name, string mod = null)
        {
            return new MonoFinder<ModuleButton>(Conditions.ModuleButton(name, mod));
        }

        [NotNull]
        static public MonoFinder<ShipCell> ShipCell(int x, int y)
        {
            return new MonoFinder<ShipCell>(Conditions.ShipCell(x, y));
        }

        [NotNull]
        static public MonoFinder<ShipCell> ShipCell(ModuleTypes type, bool isEmpty)
        {
            // Both the module flag and the emptiness must match; with isEmpty false this selects
            // an occupied cell that has the given type flag.
            return new MonoFinder<ShipCell>(target => target.HasModuleFlag(type) && target.IsEmpty == isEmpty);
        }

        [NotNull]
        static public MonoFinder<TechTreeButton> TechTreeButton(string name, string mod = null)
        {
            return new MonoFinder<TechTreeButton>(Conditions.TechTreeButton(name, mod));
        }

        [NotNull]
        static public MonoFinder<ShipCategory> ShipCategory(ShipClass category)
        {
            return new MonoFinder<ShipCategory>(target => target.ShipClass == category);
        }

        [NotNull]
        static public MonoFinder<TutorialPointerPlaceholder> PointerPlaceholder(string tutorialId)
        {
            return new MonoFinder<TutorialPointerPlaceholder>(target => target.TutorialId == tutorialId);
        }

        [NotNull]
        static public MonoFinder<TutorialHighlightPlaceholder> HighlightPlaceholder(string tutorialId)
        {
            return new MonoFinder<TutorialHighlightPlaceholder>(target => target.TutorialId == tutorialId);
        }

        [NotNull]
        static public MonoFinder<TutorialComponentRef> TutorialComponentRef(string tutorialId)
        {
            return new MonoFinder<TutorialComponentRef>(target => target.TutorialId == tutorialId);
        }
    }
}
