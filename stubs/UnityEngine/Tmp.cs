// Stand-in for TextMeshPro (TMPro): text components and the input field; no glyphs are laid out.
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace TMPro
{
    /// <summary>Text style flags.</summary>
    [Flags]
    public enum FontStyles
    {
        Normal = 0,
        Bold = 1,
        Italic = 2,
        Underline = 4,
    }

    /// <summary>Horizontal and vertical text alignment (TMP's values).</summary>
    public enum TextAlignmentOptions
    {
        TopLeft = 257,
        Top = 258,
        TopRight = 260,
        Left = 513,
        Center = 514,
        Right = 516,
        BottomLeft = 1025,
        Bottom = 1026,
        BottomRight = 1028,
        MidlineLeft = 4097,
        Midline = 4098,
        MidlineRight = 4100,
    }

    /// <summary>What happens to text that does not fit.</summary>
    public enum TextOverflowModes
    {
        Overflow = 0,
        Ellipsis = 1,
        Masking = 2,
        Truncate = 3,
    }

    /// <summary>Line wrapping.</summary>
    public enum TextWrappingModes
    {
        NoWrap = 0,
        Normal = 1,
    }

    /// <summary>A font asset.</summary>
    public partial class TMP_FontAsset : ScriptableObject
    {
    }

    /// <summary>Base of TextMeshPro texts.</summary>
    public abstract partial class TMP_Text : MaskableGraphic
    {
        [NonSerialized] private TMP_TextInfo _textInfo = new TMP_TextInfo();

        public virtual string text { get; set; } = string.Empty;

        public TMP_FontAsset font { get; set; }

        public Material fontSharedMaterial { get; set; }

        public float fontSize { get; set; } = 36f;

        public float fontSizeMin { get; set; } = 18f;

        public float fontSizeMax { get; set; } = 72f;

        public bool enableAutoSizing { get; set; }

        public FontStyles fontStyle { get; set; }

        public TextAlignmentOptions alignment { get; set; } = TextAlignmentOptions.TopLeft;

        public TextOverflowModes overflowMode { get; set; }

        public TextWrappingModes textWrappingMode { get; set; } = TextWrappingModes.Normal;

        /// <summary>Filled by ForceMeshUpdate.</summary>
        public TMP_TextInfo textInfo => _textInfo;

        /// <summary>Rebuilds textInfo: one entry per character, visible unless it is white space.</summary>
        public void ForceMeshUpdate(bool ignoreActiveState = false, bool forceTextReparsing = false)
        {
            string s = text ?? string.Empty;
            var characters = new TMP_CharacterInfo[s.Length];
            for (int i = 0; i < s.Length; i++)
            {
                characters[i].character = s[i];
                characters[i].isVisible = !char.IsWhiteSpace(s[i]);
            }
            _textInfo = new TMP_TextInfo { characterCount = s.Length, characterInfo = characters };
        }
    }

    /// <summary>A TextMeshPro text on a UI canvas.</summary>
    public partial class TextMeshProUGUI : TMP_Text
    {
    }

    /// <summary>What the last mesh update produced.</summary>
    public partial class TMP_TextInfo
    {
        public int characterCount;
        public TMP_CharacterInfo[] characterInfo = new TMP_CharacterInfo[0];
    }

    /// <summary>One character of a text.</summary>
    public partial struct TMP_CharacterInfo
    {
        public char character;
        public bool isVisible;
    }

    /// <summary>
    /// A one-line text field. Focus is the EventSystem's selection; losing it fires onEndEdit.
    /// textComponent shows the text, placeholder is enabled while it is empty.
    /// </summary>
    public partial class TMP_InputField : Selectable
    {
        private string _text = string.Empty;
        private ContentType _contentType;

        public TMP_Text textComponent { get; set; }

        public Graphic placeholder { get; set; }

        public RectTransform textViewport { get; set; }

        /// <summary>0 = no limit.</summary>
        public int characterLimit { get; set; }

        public CharacterValidation characterValidation { get; set; }

        /// <summary>Setting it sets the matching characterValidation.</summary>
        public ContentType contentType
        {
            get => _contentType;
            set
            {
                _contentType = value;
                characterValidation = value switch
                {
                    ContentType.IntegerNumber => CharacterValidation.Integer,
                    ContentType.DecimalNumber => CharacterValidation.Decimal,
                    ContentType.Alphanumeric => CharacterValidation.Alphanumeric,
                    ContentType.Name => CharacterValidation.Name,
                    ContentType.EmailAddress => CharacterValidation.EmailAddress,
                    ContentType.Pin => CharacterValidation.Digit,
                    ContentType.Custom => characterValidation,
                    _ => CharacterValidation.None,
                };
            }
        }

        /// <summary>Returns the character to insert, '\0' to reject it.</summary>
        [field: NonSerialized]
        public OnValidateInput onValidateInput { get; set; }

        public OnChangeEvent onValueChanged { get; set; } = new OnChangeEvent();

        public SubmitEvent onEndEdit { get; set; } = new SubmitEvent();

        public SubmitEvent onSubmit { get; set; } = new SubmitEvent();

        /// <summary>Setting a different text fires onValueChanged.</summary>
        public string text
        {
            get => _text;
            set => SetText(value, true);
        }

        public bool isFocused => EventSystem.current != null && EventSystem.current.currentSelectedGameObject == gameObject;

        public void SetTextWithoutNotify(string input) => SetText(input, false);

        public void ActivateInputField()
        {
            if (EventSystem.current != null)
            {
                EventSystem.current.SetSelectedGameObject(gameObject);
            }
        }

        public void DeactivateInputField()
        {
            if (isFocused)
            {
                EventSystem.current.SetSelectedGameObject(null);
            }
        }

        public override void OnDeselect(BaseEventData eventData)
        {
            onEndEdit.Invoke(_text);
        }

        /// <summary>STUB-ONLY: types one character at the end (onValidateInput or characterValidation, then characterLimit).</summary>
        public void TypeChar(char c)
        {
            c = onValidateInput != null ? onValidateInput(_text, _text.Length, c) : Validate(c);
            if (c == '\0' || characterLimit > 0 && _text.Length >= characterLimit)
            {
                return;
            }
            text = _text + c;
        }

        // Built-in validation; only Digit and Integer are checked, the others accept everything.
        private char Validate(char c)
        {
            bool digit = c >= '0' && c <= '9';
            return characterValidation switch
            {
                CharacterValidation.Digit => digit ? c : '\0',
                CharacterValidation.Integer => digit || c == '-' && _text.Length == 0 ? c : '\0',
                _ => c,
            };
        }

        private void SetText(string value, bool notify)
        {
            value ??= string.Empty;
            if (characterLimit > 0 && value.Length > characterLimit)
            {
                value = value.Substring(0, characterLimit);
            }
            if (textComponent != null)
            {
                textComponent.text = value;
            }
            if (placeholder != null)
            {
                placeholder.enabled = value.Length == 0;
            }
            if (value == _text)
            {
                return;
            }
            _text = value;
            if (notify)
            {
                onValueChanged.Invoke(value);
            }
        }

        /// <summary>Checks a typed character.</summary>
        public delegate char OnValidateInput(string text, int charIndex, char addedChar);

        /// <summary>Kinds of content.</summary>
        public enum ContentType
        {
            Standard,
            Autocorrected,
            IntegerNumber,
            DecimalNumber,
            Alphanumeric,
            Name,
            EmailAddress,
            Password,
            Pin,
            Custom,
        }

        /// <summary>Built-in character checks.</summary>
        public enum CharacterValidation
        {
            None,
            Digit,
            Integer,
            Decimal,
            Alphanumeric,
            Name,
            Regex,
            EmailAddress,
            CustomValidator,
        }

        /// <summary>Fired with the new text when it changes.</summary>
        public partial class OnChangeEvent : UnityEvent<string>
        {
        }

        /// <summary>Fired with the text when editing ends or is submitted.</summary>
        public partial class SubmitEvent : UnityEvent<string>
        {
        }
    }
}
