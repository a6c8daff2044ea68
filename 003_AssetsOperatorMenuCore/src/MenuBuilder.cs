/*
 * Builds the operator menu tree from a ConfigData. The root holds Global Settings, Hardware
 * Settings, an optional Game Settings branch and Exit. Game Settings appears only when
 * config.Games has entries, with one submenu per game whose Toggle and Integer items carry config
 * paths indexed by the game's list position. Every submenu ends with a Back item. Item values are
 * left at their defaults here and can be filled from the config by ConfigurationBinder using each
 * ConfigPath.
 */
using Assets.Core;

namespace Assets.OperatorMenu.Core
{
    /// <summary>
    /// ConfigData를 읽어 메뉴 트리를 생성
    /// 게임 타입 수에 맞춰 동적으로 구성
    /// </summary>
    public class MenuBuilder
    {
        /// <summary>
        /// ConfigData 기반 메뉴 트리 생성
        /// </summary>
        public MenuNode BuildMenuTree(ConfigData config)
        {
            // 루트 노드 생성
            var root = new MenuNode(new MenuItemData("OPERATOR MENU", MenuItemType.Submenu));

            // Global Settings 서브메뉴
            var globalSettings = new MenuNode(new MenuItemData("Global Settings", MenuItemType.Submenu));
            // "FreePlay" is resolved case-insensitively against a top-level member of ConfigData.
            globalSettings.AddChild(new MenuNode(new MenuItemData(
                label: "Free Play",
                type: MenuItemType.Toggle,
                configPath: "FreePlay"
            )));
            // Back is added last, so it is the final entry in the submenu.
            globalSettings.AddChild(new MenuNode(new MenuItemData("Back", MenuItemType.Back)));
            root.AddChild(globalSettings);

            // Hardware Settings 서브메뉴 (현재는 비어있음)
            var hardwareSettings = new MenuNode(new MenuItemData("Hardware Settings", MenuItemType.Submenu));
            // This submenu holds only its Back item.
            hardwareSettings.AddChild(new MenuNode(new MenuItemData("Back", MenuItemType.Back)));
            root.AddChild(hardwareSettings);

            // Game Settings 서브메뉴 (Games 리스트를 기반으로 동적 생성)
            if (config.Games != null && config.Games.Count > 0)
            {
                // This branch is skipped when Games is null or empty, leaving the root with three
                // children: Global Settings, Hardware Settings and Exit.
                var gameSettings = new MenuNode(new MenuItemData("Game Settings", MenuItemType.Submenu));

                // The index i feeds both the fallback label and the config paths, so the paths
                // match the game's position in the list.
                for (int i = 0; i < config.Games.Count; i++)
                {
                    // 각 게임별 서브메뉴
                    var gameNode = new MenuNode(new MenuItemData(
                        label: config.Games[i].Name ?? $"Game {i + 1}",
                        type: MenuItemType.Submenu
                    ));

                    // For i = 1 the path is "Games[1].Enabled", which ParsePath turns into an
                    // indexed step on Games followed by Enabled.
                    gameNode.AddChild(new MenuNode(new MenuItemData(
                        label: "Enabled",
                        type: MenuItemType.Toggle,
                        configPath: $"Games[{i}].Enabled"
                    )));

                    // Min, Max and Step are attached to the item only; LoadValue copies the stored
                    // number without checking it against this range.
                    gameNode.AddChild(new MenuNode(new MenuItemData(
                        label: "Ball Count",
                        type: MenuItemType.Integer,
                        configPath: $"Games[{i}].BallCount"
                    )
                    {
                        MinValue = 1,
                        MaxValue = 20,
                        Step = 1
                    }));

                    // The range is given in seconds, matching the label, with a step of 10.
                    gameNode.AddChild(new MenuNode(new MenuItemData(
                        label: "Time Limit (sec)",
                        type: MenuItemType.Integer,
                        configPath: $"Games[{i}].TimeLimit"
                    )
                    {
                        MinValue = 30,
                        MaxValue = 300,
                        Step = 10
                    }));

                    gameNode.AddChild(new MenuNode(new MenuItemData("Back", MenuItemType.Back)));
                    gameSettings.AddChild(gameNode);
                }

                // The group-level Back comes after every game submenu.
                gameSettings.AddChild(new MenuNode(new MenuItemData("Back", MenuItemType.Back)));
                root.AddChild(gameSettings);
            }

            // Exit 버튼
            root.AddChild(new MenuNode(new MenuItemData("Exit", MenuItemType.Exit)));

            // AddChild has set each node's Parent, so navigation can move upward from any node to
            // this root.
            return root;
        }
    }
}
