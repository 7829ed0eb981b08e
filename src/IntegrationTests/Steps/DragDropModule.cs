/*
 * Drags a module button onto a ship cell and checks that the cell now holds the same module as the
 * button's prefab.
 */
using IntegrationTests.Finders;
using NUnit.Framework;
using ShipBuilding.Modules;
using UI;
using UnityEngine;
using Utils;
using Object = UnityEngine.Object;

namespace IntegrationTests.Steps
{
    public class DragDropModule : DragDropStep<ModuleButton, ShipCell>
    {
        public DragDropModule(IFinder<ModuleButton> finder1, IFinder<ShipCell> finder2, float time = 0.25f) : base(finder1, finder2, time)
        {
            TargetOffset = new Vector2(0, 10);
        }

        protected override void AssertDrop()
        {
            // Cast to UnityEngine.Object so the null check uses Unity's destroyed-object
            // comparison.
            var sourcePrefab = (Object)Source.GetModulePrefab();
            Assert.IsTrue(sourcePrefab != null, "Source module is null");
            var destModule = Destination.Module;

            Assert.IsTrue(destModule != null, "Destination module is null");

            // Clone suffixes are stripped from both names, so an instantiated "Engine(Clone)" on
            // the cell matches a prefab named "Engine".
            Assert.AreEqual(
                sourcePrefab.name.Replace("(Clone)", string.Empty),
                destModule.name.Replace("(Clone)", string.Empty),
                "Module drop failed!"
            );
        }
    }
}
