using System;

namespace Assets.OperatorMenu.Core
{
    /// <summary>
    /// 메뉴 아이템의 타입 정의
    /// </summary>
    public enum MenuItemType
    {
        /// <summary>
        /// The bracketed text is what GetDisplayValue returns for each type.
        /// </summary>
        Submenu,    // 하위 메뉴로 진입 (>)
        Toggle,     // ON/OFF 토글
        Integer,    // 숫자 값 조작
        Back,       // 이전 메뉴로 복귀 (< BACK)
        Exit        // 메뉴 닫기 (EXIT)
    }

    /// <summary>
    /// 메뉴 항목의 데이터를 담는 클래스
    /// </summary>
    [Serializable]
    public class MenuItemData
    {
        /// <summary>
        /// 메뉴에 표시되는 라벨
        /// </summary>
        public string Label { get; set; }

        /// <summary>
        /// 메뉴 항목의 타입
        /// </summary>
        public MenuItemType Type { get; set; }

        /// <summary>
        /// Toggle 타입: 현재 ON/OFF 상태
        /// </summary>
        public bool BoolValue { get; set; } = false;

        /// <summary>
        /// Integer 타입: 현재 값
        /// </summary>
        public int IntValue { get; set; } = 0;

        /// <summary>
        /// Integer 타입: 최소값
        /// </summary>
        public int MinValue { get; set; } = 0;

        /// <summary>
        /// Integer 타입: 최대값
        /// </summary>
        public int MaxValue { get; set; } = 0;

        /// <summary>
        /// Integer 타입: 증감 단위 (기본값 1, 일부 설정은 10 단위 필요)
        /// </summary>
        public int Step { get; set; } = 1;

        /// <summary>
        /// ConfigData의 속성 경로
        /// 예: "FreePlay", "Games[0].BallCount"
        /// </summary>
        public string ConfigPath { get; set; }

        /// <summary>
        /// Integer 편집 모드 활성화 여부
        /// </summary>
        public bool IsInEditMode { get; set; } = false;

        /// <summary>
        /// Min, Max and Step are left at 0, 0 and 1 here and are set with an object initializer for
        /// Integer items.
        /// </summary>
        public MenuItemData(string label, MenuItemType type, string configPath = null)
        {
            Label = label;
            Type = type;
            ConfigPath = configPath;
        }

        /// <summary>
        /// 항목의 현재 값을 문자열로 반환 (UI 표시용)
        /// </summary>
        public string GetDisplayValue()
        {
            // Values are shown as stored; nothing here clamps IntValue to MinValue and MaxValue.
            switch (Type)
            {
                case MenuItemType.Toggle:
                    return BoolValue ? "ON" : "OFF";
                case MenuItemType.Integer:
                    return IntValue.ToString();
                case MenuItemType.Submenu:
                    return ">";
                case MenuItemType.Back:
                    return "< BACK";
                case MenuItemType.Exit:
                    return "EXIT";
                default:
                    // Unreachable for the defined enum values; it only covers casts of other
                    // integers.
                    return "";
            }
        }
    }
}
