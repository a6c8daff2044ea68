using System.Collections.Generic;

namespace Assets.OperatorMenu.Core
{
    /// <summary>
    /// 메뉴 트리의 개별 노드
    /// 재귀 구조로 multi-level 메뉴 구성
    /// </summary>
    public class MenuNode
    {
        /// <summary>
        /// 노드의 메타데이터
        /// </summary>
        public MenuItemData Data { get; set; }

        /// <summary>
        /// 부모 노드 참조
        /// </summary>
        public MenuNode Parent { get; set; }

        /// <summary>
        /// 자식 노드 목록
        /// </summary>
        public List<MenuNode> Children { get; set; }

        public MenuNode(MenuItemData data, MenuNode parent = null)
        {
            Data = data;
            Parent = parent;
            Children = new List<MenuNode>();
        }

        /// <summary>
        /// 자식 노드를 추가
        /// </summary>
        public void AddChild(MenuNode child)
        {
            // Parent is always overwritten, so a node added to a second parent keeps only the last
            // as its Parent while both lists still hold it.
            child.Parent = this;
            Children.Add(child);
        }

        /// <summary>
        /// 자식이 있는지 확인
        /// </summary>
        public bool HasChildren => Children != null && Children.Count > 0;

        /// <summary>
        /// 루트 노드 여부
        /// </summary>
        public bool IsRoot => Parent == null;
    }
}
