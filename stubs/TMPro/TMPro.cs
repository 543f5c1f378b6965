// Stand-in for the text plug-in's components and assets (TMPro): text state, link parsing, input field, font assets.
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    public struct TMP_LinkInfo
    {
        internal string LinkId;

        public string GetLinkID() => LinkId ?? "";
    }

    public class TMP_TextInfo
    {
        public int linkCount;
        public TMP_LinkInfo[] linkInfo;
    }

    public abstract class TMP_Text : Graphic
    {
        private static readonly Regex _link = new Regex("<link=\"?([^\">]*)\"?>", RegexOptions.IgnoreCase);

        public virtual string text { get; set; } = "";

        /// <summary>The links of the current text's <c>&lt;link="id"&gt;</c> tags, in order.</summary>
        public TMP_TextInfo textInfo
        {
            get
            {
                TMP_LinkInfo[] links = _link.Matches(text ?? "").Select(m => new TMP_LinkInfo { LinkId = m.Groups[1].Value }).ToArray();
                return new TMP_TextInfo { linkCount = links.Length, linkInfo = links };
            }
        }

        /// <summary>
        /// Does nothing here, since textInfo re-parses the text on every read; in TextMesh Pro this
        /// call rebuilds the mesh and refreshes textInfo.
        /// </summary>
        public void ForceMeshUpdate()
        {
        }
    }

    public class TextMeshProUGUI : TMP_Text
    {
    }

    public class TMP_InputField : Selectable
    {
        private string _text = "";

        public Graphic placeholder;
        public int characterLimit;
        public bool multiLine;

        public string text
        {
            get => _text;
            set
            {
                _text = value ?? "";
                if (characterLimit > 0 && _text.Length > characterLimit)
                {
                    _text = _text.Substring(0, characterLimit);
                }
            }
        }
    }

    public class TMP_FontAsset : ScriptableObject
    {
        public List<TMP_FontAsset> fallbackFontAssetTable = new List<TMP_FontAsset>();
    }
}
