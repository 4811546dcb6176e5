// Stand-in for the game's HUD parts: Hud (build menu), BuildUiPieceButton, KeyHints, UITooltip, ButtonSfx.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>The HUD: the build menu with its search field, piece buttons and selected-piece label.</summary>
public class Hud : MonoBehaviour
{
    public static Hud instance;
    public BuildUi m_buildUi = new BuildUi();
    public GameObject m_pieceSelectionWindow;
    public RectTransform m_pieceListRoot;
    public GameObject m_pieceIconPrefab;
#pragma warning disable CS0649 // set in the scene (the runner)
    private TMP_Text m_buildSelection;
#pragma warning restore CS0649
    private readonly List<BuildUiPieceButton> _pieceIcons = new List<BuildUiPieceButton>();

    /// <summary>The build menu's parts.</summary>
    public class BuildUi
    {
        public TMP_InputField m_searchField;
    }

    private void Awake()
    {
        instance = this;
    }

    /// <summary>Opens the build menu with one button per piece the player knows.</summary>
    public void ShowPieceSelection(List<Piece> pieces, Player player)
    {
        foreach (BuildUiPieceButton old in _pieceIcons)
        {
            Destroy(old.gameObject);
        }
        _pieceIcons.Clear();
        m_pieceSelectionWindow.SetActive(true);
        foreach (Piece piece in pieces)
        {
            if (!player.IsRecipeKnown(piece.m_name))
            {
                continue;
            }
            GameObject go = Instantiate(m_pieceIconPrefab, m_pieceListRoot);
            go.SetActive(true);
            int i = _pieceIcons.Count;
            ((RectTransform)go.transform).anchoredPosition = new Vector2(i % 10 * 72f, -(i / 10) * 72f);
            BuildUiPieceButton button = go.GetComponent<BuildUiPieceButton>();
            _pieceIcons.Add(button);
            button.Setup(piece);
        }
    }

    public void HidePieceSelection()
    {
        m_pieceSelectionWindow.SetActive(false);
    }

    public List<BuildUiPieceButton> GetPieceButtons()
    {
        return _pieceIcons;
    }

    internal void SetBuildSelection(Piece piece)
    {
        m_buildSelection.text = Localization.instance.Localize(piece.m_name);
    }
}

/// <summary>One piece's button in the build menu.</summary>
public class BuildUiPieceButton : MonoBehaviour, IPointerEnterHandler
{
    private Piece _piece;

    public Piece Piece => _piece;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Setup(Piece piece)
    {
        _piece = piece;
    }

    /// <summary>Hovering shows the piece's name in the HUD.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void OnPointerEnter(PointerEventData eventData)
    {
        if (_piece != null && Hud.instance != null)
        {
            Hud.instance.SetBuildSelection(_piece);
        }
    }
}

/// <summary>The key hint rows; the inventory rows show while the inventory is open.</summary>
public class KeyHints : MonoBehaviour
{
    public GameObject m_inventoryHints;
    public GameObject m_inventoryHintsGamepad;

    private void Update()
    {
        // no gamepad here: its row stays hidden
        m_inventoryHints.SetActive(InventoryGui.IsVisible());
        m_inventoryHintsGamepad.SetActive(false);
    }
}

/// <summary>A tooltip on a UI object: topic and text, shown with the tooltip prefab.</summary>
public class UITooltip : MonoBehaviour
{
    public string m_topic = "";
    public string m_text = "";
#pragma warning disable CS0169 // set in the scene (the runner), read by the plug-in
    [SerializeField]
    private GameObject m_tooltipPrefab;
#pragma warning restore CS0169
}

/// <summary>The sound a button plays when clicked.</summary>
public class ButtonSfx : MonoBehaviour
{
    public GameObject m_sfxPrefab;
}
