using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Assets.Core;
using Assets.OperatorMenu.Core;
using UnityEngine;

namespace Example
{
    /// <summary>
    /// The operator scene's short example of the operator menu core: the tree built from the
    /// settings, each item loaded through the binder, and changes saved back to the config file.
    /// </summary>
    public class OperatorMenu : MonoBehaviour
    {
        private MenuNode root;
        private ConfigurationBinder binder;

        private void Start()
        {
            root = new MenuBuilder().BuildMenuTree(ConfigManager.Settings);
            binder = new ConfigurationBinder(ConfigManager.Settings);
            foreach (MenuNode node in Nodes(root))
            {
                binder.LoadValue(node.Data);
            }
        }

        /// <summary>
        /// Sets the item with that config path, saves it through the binder and writes the file.
        /// </summary>
        public string Set(string path, string value)
        {
            MenuItemData item = Nodes(root).Select(n => n.Data).FirstOrDefault(d => string.Equals(d.ConfigPath, path, StringComparison.OrdinalIgnoreCase));
            if (item == null)
            {
                return $"No menu item has the path '{path}'";
            }

            if (item.Type == MenuItemType.Toggle)
            {
                item.BoolValue = value.Equals("on", StringComparison.OrdinalIgnoreCase) || value.Equals("true", StringComparison.OrdinalIgnoreCase);
            }
            else
            {
                item.IntValue = int.Parse(value);
            }

            binder.SaveValue(item);
            ConfigManager.Instance.SaveConfig();
            return $"{item.Label} = {item.GetDisplayValue()}, saved";
        }

        public void Print(StringBuilder screen)
        {
            Print(screen, root, 0);
        }

        private static void Print(StringBuilder screen, MenuNode node, int depth)
        {
            screen.AppendLine($"{new string(' ', 2 * depth)}{node.Data.Label} [{node.Data.GetDisplayValue()}]");
            foreach (MenuNode child in node.Children)
            {
                Print(screen, child, depth + 1);
            }
        }

        private static IEnumerable<MenuNode> Nodes(MenuNode node)
        {
            return new[] { node }.Concat(node.Children.SelectMany(Nodes));
        }
    }
}
