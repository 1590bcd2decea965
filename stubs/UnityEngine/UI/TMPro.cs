// Stand-in for TextMesh Pro: text components that lay their text out in a plain grid and keep per-character vertex colours.
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace TMPro
{
    [Flags] public enum FontStyles { Normal = 0x0, Bold = 0x1 }
    [Flags] public enum TMP_VertexDataUpdateFlags { Vertices = 0x1, Colors32 = 0x10 }

    public struct TMP_CharacterInfo
    {
        public char character;
        public bool isVisible;
        public int vertexIndex;
        public int materialReferenceIndex;
        public Vector3 bottomLeft;
        public Vector3 bottomRight;
    }

    public struct TMP_MeshInfo
    {
        public Color32[] colors32;
        public Vector3[] vertices;
    }

    [Serializable]
    public class TMP_TextInfo
    {
        public int characterCount;
        public TMP_CharacterInfo[] characterInfo = new TMP_CharacterInfo[0];
        public TMP_MeshInfo[] meshInfo = new TMP_MeshInfo[1];
    }

    public class TMP_Text : MaskableGraphic
    {
        // Layout grid: every character is half as wide as a line (36 pt) is tall.
        const float k_LineHeight = 36f, k_CharWidth = 18f;

        string m_text = "";
        bool m_IsDirty = true;
        TMP_TextInfo m_TextInfo = new TMP_TextInfo();

        public virtual string text { get => m_text; set { m_text = value; m_IsDirty = true; } }
        public void SetText(string sourceText) => text = sourceText;
        public FontStyles fontStyle { get; set; }
        public int maxVisibleCharacters { get; set; } = 99999;
        public bool isRightToLeftText { get; set; }
        public TMP_TextInfo textInfo { get { if (m_IsDirty) ForceMeshUpdate(); return m_TextInfo; } }

        protected override void OnEnable() => m_IsDirty = true;

        // Rebuilds the text info: rich-text tags removed, one character and one quad (4 vertices: bottom-left, top-left, top-right,
        // bottom-right, and their colours) per character.
        public void ForceMeshUpdate()
        {
            string shown = Regex.Replace(m_text ?? "", "<[^<>]+>", "");
            var info = m_TextInfo;
            info.characterCount = shown.Length;
            info.characterInfo = new TMP_CharacterInfo[shown.Length];
            var colors = new Color32[shown.Length * 4];
            var vertices = new Vector3[shown.Length * 4];
            // Every character takes the graphic's single colour; colour tags are stripped above
            // and tint nothing, unlike in TMP.
            Color32 c = color;
            int line = 0, column = 0;
            for (int i = 0; i < shown.Length; i++)
            {
                char ch = shown[i];
                float left = column * k_CharWidth, right = left + k_CharWidth, bottom = -(line + 1) * k_LineHeight, top = bottom + k_LineHeight;
                info.characterInfo[i] = new TMP_CharacterInfo
                {
                    character = ch, isVisible = !char.IsWhiteSpace(ch), vertexIndex = i * 4,
                    bottomLeft = new Vector3(left, bottom, 0), bottomRight = new Vector3(right, bottom, 0)
                };
                vertices[i * 4] = new Vector3(left, bottom, 0);
                vertices[i * 4 + 1] = new Vector3(left, top, 0);
                vertices[i * 4 + 2] = new Vector3(right, top, 0);
                vertices[i * 4 + 3] = new Vector3(right, bottom, 0);
                for (int v = 0; v < 4; v++) colors[i * 4 + v] = c;
                // Lines break only at '\n' here, whereas TMP also wraps at the rect edge when word
                // wrapping is on.
                if (ch == '\n') { line++; column = 0; } else column++;
            }
            info.meshInfo = new[] { new TMP_MeshInfo { colors32 = colors, vertices = vertices } };
            m_IsDirty = false;
        }

        // The vertices and colours live in textInfo.meshInfo already; there is no mesh to upload them to.
        public void UpdateVertexData(TMP_VertexDataUpdateFlags flags) { }

        Vector2 Measure(int count)
        {
            var info = textInfo;
            float width = 0, height = 0;
            for (int i = 0; i < Math.Min(count, info.characterCount); i++)
            {
                var ci = info.characterInfo[i];
                if (ci.character != '\n') width = Math.Max(width, ci.bottomRight.x);
                height = Math.Max(height, -ci.bottomLeft.y);
            }
            return new Vector2(width, height);
        }

        public Vector2 GetPreferredValues() => Measure(int.MaxValue);
        public Vector2 GetRenderedValues(bool onlyVisibleCharacters) => Measure(onlyVisibleCharacters ? maxVisibleCharacters : int.MaxValue);

        public Bounds bounds
        {
            get { var size = Measure(maxVisibleCharacters); return new Bounds(new Vector3(size.x / 2, -size.y / 2, 0), new Vector3(size.x, size.y, 0)); }
        }
    }

    public class TextMeshProUGUI : TMP_Text { }
    public class TextMeshPro : TMP_Text { }

    public class TMP_SpriteAsset : ScriptableObject { }

    public class TMP_InputField : Selectable
    {
        /// <summary>
        /// Setting text raises no event here, whereas TMP_InputField's text setter invokes
        /// onValueChanged.
        /// </summary>
        public string text { get; set; } = "";
    }

    public class TMP_Dropdown : Selectable
    {
        [Serializable]
        public class OptionData
        {
            public string text;
            public OptionData() { }
            public OptionData(string text) { this.text = text; }
        }

        [Serializable] public class DropdownEvent : UnityEvent<int> { }

        List<OptionData> m_Options = new List<OptionData>();
        int m_Value;
        public DropdownEvent onValueChanged = new DropdownEvent();

        public List<OptionData> options => m_Options;

        public int value
        {
            get => m_Value;
            set
            {
                if (value == m_Value || m_Options.Count == 0) return;
                m_Value = Mathf.Clamp(value, 0, m_Options.Count - 1);
                onValueChanged.Invoke(m_Value);
            }
        }

        public void AddOptions(List<string> options) { foreach (var option in options) m_Options.Add(new OptionData(option)); }
        public void ClearOptions() { m_Options.Clear(); m_Value = 0; }
        /// <summary>
        /// Does nothing in this stub; TMP's dropdown updates its caption from the selected option.
        /// </summary>
        public void RefreshShownValue() { }
    }
}
