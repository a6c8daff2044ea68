/*
 * Copies values between menu items and a ConfigData object by following dotted paths such as
 * "Games[0].BallCount". Each step of a path is resolved through public instance properties and
 * fields found by reflection, with names matched case-insensitively. LoadValue reads a path with
 * GetConfigValue and stores the result in the item's BoolValue or IntValue according to the item's
 * type. SaveValue goes the other way through SetConfigValue. Both path walkers split the path with
 * ParsePath, and a missing member, a null step or an out-of-range index makes them stop quietly,
 * returning null or writing nothing.
 */
using Assets.Core;
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text.RegularExpressions;
using UnityEngine;

namespace Assets.OperatorMenu.Core
{
    /// <summary>
    /// ConfigData 기반 동적 바인딩 엔진
    /// 리플렉션을 사용하여 메뉴 항목의 ConfigPath를 해석하고
    /// ConfigData의 값을 동적으로 읽고 씁니다.
    /// </summary>
    public class ConfigurationBinder
    {
        /// <summary>
        /// Root object for every path walk in both reading and writing.
        /// </summary>
        private ConfigData configData;

        public ConfigurationBinder(ConfigData config)
        {
            configData = config;
        }

        /// <summary>
        /// ConfigData에서 값을 읽어 MenuItemData에 반영
        /// </summary>
        public void LoadValue(MenuItemData item)
        {
            // Items without a ConfigPath, such as the Submenu, Back and Exit items MenuBuilder
            // creates, are left unchanged.
            if (string.IsNullOrEmpty(item.ConfigPath))
                return;

            // Null comes back both for a path that cannot be resolved and for a member that really
            // holds null, so the branches below cannot tell these apart.
            object value = GetConfigValue(item.ConfigPath);
            
            Debug.Log($"[ConfigurationBinder] Loading path '{item.ConfigPath}': value = {value}, type = {value?.GetType().Name ?? "null"}, item.Type = {item.Type}");
            
            // Toggle items accept only a boxed bool; any other value, including null, leaves
            // BoolValue as it was and logs a warning.
            if (item.Type == MenuItemType.Toggle)
            {
                if (value is bool boolValue)
                {
                    item.BoolValue = boolValue;
                    Debug.Log($"[ConfigurationBinder] Set BoolValue to {boolValue} for '{item.Label}'");
                }
                else
                {
                    Debug.LogWarning($"[ConfigurationBinder] Failed to cast value to bool for '{item.Label}'. Value: {value}, Value type: {value?.GetType().FullName ?? "null"}");
                }
            }
            else if (item.Type == MenuItemType.Integer && value != null)
            {
                // An exact int is taken directly; otherwise the value's text is parsed, so a long
                // 5 or the string "5" loads as 5, while 5.5 fails and IntValue keeps its previous
                // value.
                if (value is int intValue)
                {
                    item.IntValue = intValue;
                    Debug.Log($"[ConfigurationBinder] Set IntValue to {intValue} for '{item.Label}'");
                }
                else if (int.TryParse(value.ToString(), out int parsedValue))
                {
                    item.IntValue = parsedValue;
                    Debug.Log($"[ConfigurationBinder] Set IntValue to {parsedValue} (parsed) for '{item.Label}'");
                }
                else
                {
                    Debug.LogWarning($"[ConfigurationBinder] Failed to parse value to int for '{item.Label}'. Value: {value}");
                }
            }
            else
            {
                // Reached for Integer items whose value is null and for every other item type that
                // carries a ConfigPath.
                Debug.LogWarning($"[ConfigurationBinder] Failed to load value for '{item.Label}' (path: '{item.ConfigPath}'). Value: {value}, Expected Type: {item.Type}");
            }
        }

        /// <summary>
        /// MenuItemData의 값을 ConfigData에 저장
        /// </summary>
        public void SaveValue(MenuItemData item)
        {
            if (string.IsNullOrEmpty(item.ConfigPath))
                return;

            // Stays null for types other than Toggle and Integer, so such items never write to the
            // config.
            object value = null;

            if (item.Type == MenuItemType.Toggle)
            {
                value = item.BoolValue;
            }
            else if (item.Type == MenuItemType.Integer)
            {
                value = item.IntValue;
            }

            if (value != null)
            {
                SetConfigValue(item.ConfigPath, value);
            }
        }

        /// <summary>
        /// ConfigPath를 따라 ConfigData의 값을 읽음
        /// 예: "Games[0].BallCount" -> configData.Games[0].BallCount
        /// </summary>
        private object GetConfigValue(string path)
        {
            try
            {
                PathPart[] pathParts = ParsePath(path);
                // Each path part replaces current with the member value it names, starting from
                // configData.
                object current = configData;

                foreach (PathPart part in pathParts)
                {
                    // A null object partway along the path ends the walk with null instead of
                    // throwing.
                    if (current == null) return null;

                    if (part.IsArrayAccess)
                    {
                        // 배열 또는 리스트 접근: "Games[0]"
                        var property = current.GetType().GetProperty(part.Name, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
                        // Both a property and a field are looked up; when both exist, the property
                        // is the one read.
                        var field = current.GetType().GetField(part.Name, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);

                        if (property == null && field == null)
                            return null;

                        var collection = (property != null ? property.GetValue(current) : field.GetValue(current)) as System.Collections.IList;
                        // An index past the end returns null, e.g. "Games[2]" when Games has two
                        // entries; a member that does not implement IList also yields null.
                        if (collection == null || part.Index >= collection.Count)
                            return null;

                        current = collection[part.Index];
                    }
                    else
                    {
                        // 일반 프로퍼티/필드 접근
                        var property = current.GetType().GetProperty(part.Name, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
                        var field = current.GetType().GetField(part.Name, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);

                        if (property == null && field == null)
                        {
                            // Only a missing plain member is logged; a missing indexed member
                            // returns null silently.
                            Debug.LogWarning($"[ConfigurationBinder] Property/Field '{part.Name}' not found on type {current.GetType().Name}");
                            return null;
                        }

                        current = property != null ? property.GetValue(current) : field.GetValue(current);
                    }
                }

                // A value-type member comes back boxed, which is why LoadValue checks with "is".
                return current;
            }
            catch (Exception ex)
            {
                // Exceptions thrown during the walk, such as from a property getter, are logged
                // and turned into null.
                Debug.LogError($"Error getting config value for path '{path}': {ex.Message}");
                return null;
            }
        }

        /// <summary>
        /// ConfigPath를 따라 ConfigData에 값을 쓰기
        /// </summary>
        private void SetConfigValue(string path, object value)
        {
            try
            {
                PathPart[] pathParts = ParsePath(path);
                object current = configData;

                // All parts except the last are walked to reach the object that owns the target
                // member; for a single-part path like "FreePlay", the loop does not run and
                // current stays configData.
                for (int i = 0; i < pathParts.Length - 1; i++)
                {
                    PathPart part = pathParts[i];

                    if (part.IsArrayAccess)
                    {
                        var property = current.GetType().GetProperty(part.Name, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
                        var field = current.GetType().GetField(part.Name, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);

                        if (property == null && field == null)
                            return;

                        var collection = (property != null ? property.GetValue(current) : field.GetValue(current)) as System.Collections.IList;
                        // An out-of-range index ends the write without any log.
                        if (collection == null || part.Index >= collection.Count)
                            return;

                        current = collection[part.Index];
                    }
                    else
                    {
                        var property = current.GetType().GetProperty(part.Name, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
                        var field = current.GetType().GetField(part.Name, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);

                        if (property == null && field == null)
                            return;

                        current = property != null ? property.GetValue(current) : field.GetValue(current);
                        // A null intermediate object ends the write silently.
                        if (current == null)
                            return;
                    }
                }

                // 마지막 요소에 값 저장
                PathPart lastPart = pathParts[pathParts.Length - 1];
                // Only the last part's name is used here; its index, if it has one, plays no part
                // in the write.
                var lastProperty = current.GetType().GetProperty(lastPart.Name, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
                var lastField = current.GetType().GetField(lastPart.Name, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);

                // A read-only property falls back to a field of the same name; if neither is
                // usable, nothing is written and nothing is logged.
                if (lastProperty != null && lastProperty.CanWrite)
                {
                    lastProperty.SetValue(current, value);
                }
                else if (lastField != null)
                {
                    lastField.SetValue(current, value);
                }
            }
            catch (Exception ex)
            {
                // Errors are logged and not rethrown, so SaveValue cannot tell whether the write
                // happened.
                Debug.LogError($"Error setting config value for path '{path}': {ex.Message}");
            }
        }

        /// <summary>
        /// ConfigPath 파싱
        /// 예: "Games[0].BallCount" -> [{"Games", 0, IsArrayAccess: true}, {"BallCount", ...}]
        /// </summary>
        private PathPart[] ParsePath(string path)
        {
            var parts = new List<PathPart>();
            // "Games[0].BallCount" splits into "Games[0]" and "BallCount"; an empty segment from
            // ".." becomes a plain name that matches no member.
            string[] segments = path.Split('.');

            foreach (string segment in segments)
            {
                // The whole segment must be a word name followed by one bracketed decimal index;
                // "Games[0][1]" or "Games[-1]" fail the match and are kept as plain names.
                var arrayMatch = Regex.Match(segment, @"^(\w+)\[(\d+)\]$");
                // A digit string too large for int makes int.Parse throw, which the calling
                // walker's catch logs.
                if (arrayMatch.Success)
                {
                    // 배열 접근
                    parts.Add(new PathPart
                    {
                        Name = arrayMatch.Groups[1].Value,
                        IsArrayAccess = true,
                        Index = int.Parse(arrayMatch.Groups[2].Value)
                    });
                }
                else
                {
                    // 일반 프로퍼티/필드
                    parts.Add(new PathPart
                    {
                        Name = segment,
                        IsArrayAccess = false
                    });
                }
            }

            return parts.ToArray();
        }

        /// <summary>
        /// One path step; Index is meaningful only when IsArrayAccess is true.
        /// </summary>
        private struct PathPart
        {
            public string Name;
            public bool IsArrayAccess;
            public int Index;
        }
    }
}
