/*
 * Builds the predicate delegates the finders use to match module buttons, ship cells, tech-tree
 * buttons or any object by name. A null modification argument lets every modification match.
 */
using UI;
using UI.TechTree;
using UnityEngine;


namespace IntegrationTests.Finders
{
    static public class Conditions
    {
        static public Condition<ModuleButton> ModuleButton(string name, string mod = null)
        {
            return target => target.ModuleName == name && (mod == null || target.Modification == mod);
        }

        static public Condition<ShipCell> ShipCell(int x, int y)
        {
            return target =>
            {
                var pos = target.GetComponent<Transform>().localPosition;

                // Positions are compared with a 0.01 tolerance because localPosition is floating
                // point; ShipCell(1, 2) matches a cell at (1.004, 1.998).
                return Mathf.Abs(pos.x - x) < 0.01f && Mathf.Abs(pos.y - y) < 0.01f;
            };
        }

        static public Condition<TechTreeButton> TechTreeButton(string name, string mod = null)
        {
            // The Module null check runs first, so buttons with no module are skipped instead of
            // throwing.
            return target => target.Module != null && target.Module.name == name && (mod == null || target.Module.Modification == mod);
        }

        static public Condition<Object> Name(string name)
        {
            return target => target.name == name;
        }
    }
}
