using Steamworks;
using System;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Gerencia a abertura e o fechamento do controle dos painéis do menu.
/// </summary>
public class GUI_ControlPanel : MonoBehaviour
{
    /// <summary>
    /// Instancia única desse script. Há apenas uma janela por cena, sem se requer mais de uma instância.
    /// </summary>
    public static GUI_ControlPanel instance;

    private bool _blockMenuOpen = false;
    public bool blockMenuOpen { get { return _blockMenuOpen; } set { _blockMenuOpen = value; if(value && isMenuOpen) CloseMenu(); if (!value) menuCloseTime = Time.unscaledTime; } }
    public bool getIsMenuOpen { get { return isMenuOpen; } }
    private bool isMenuOpen = false;

    [SerializeField] private RectTransform canvasTransform;
    public RectTransform getCanvasTransform { get { return canvasTransform; } }
    [SerializeField] private GameObject menuGameObject;

    [SerializeField] private PanelData[] panelDatas;
    /// <summary>
    /// Deabilita esses objetos toda vez que o painel mudar.
    /// </summary>
    [Space()]
    [SerializeField] private GameObject[] disableOnPanelChange;

    [Space(), Header("Bestiary")]
    [SerializeField] private GameObject bestiaryNotificationGameObject;

    [Space(), Header("Items")]
    [SerializeField] private CharacterGraphicHandler playerPreviewGraphicHandler;
    public CharacterGraphicHandler getPlayerPreviewGraphicHandler { get { return playerPreviewGraphicHandler; } }

    [Space(), Header("Options")]
    [SerializeField] private GameOptions gameOptions;

    public Delegate_Bool delegate_onGamePause;
    private static bool gamePaused = false;
    public static bool getGameIsPaused { get { return gamePaused; } }

    private float menuCloseTime = 0.0f;

    private Callback<GameOverlayActivated_t> m_GameOverlayActivated;

    #region Editor Variables
    [Space()]
    [SerializeField] private int startingPanelIndex = 4;
    #endregion

    private int currentlyOpenPanel = -1;

    private void Awake()
    {
        instance = this;

        if (canvasTransform.gameObject.activeSelf)
        {
            for (int i = 0; i < panelDatas.Length; i++)
            {
                if (panelDatas[i].enabledGameObjects[0].activeSelf)
                {
                    OpenMenu(i);
                    break;
                }
            }
        }

        gameOptions.Init();
    }

    private void Start()
    {
        if(!Application.isEditor)
            StartCoroutine(PreloadElements());

        m_GameOverlayActivated = Callback<GameOverlayActivated_t>.Create(OnGameOverlayActivated);
    }

    private void Update()
    {
        if (isMenuOpen && Time.timeScale != 0.0f)
            Time.timeScale = 0.0f;
    }

    private void OnEnable()
    {
        if (instance == null)
            instance = this;

        StartCoroutine(UpdateRoutine());
    }

    private IEnumerator UpdateRoutine()
    {
        while(true)
        {
            yield return new WaitForEndOfFrame();

            if (isMenuOpen)
            {
                PressedNextPanel("MenuPanelNext");
                PressedPreviousPanel("MenuPanelPrevious");
            }
        }
    }

    /// <summary>
    /// Ativa todos os objeto antes da primeira vez que o menu abre para forçar o preload dos sprites antes do uso.<br></br>
    /// Sem essa carregamento prévio, a janela freeza quando aberta. Unity Bug :D
    /// O problema é que todas as imagens tem que está com "Single Sprites", nada de "Multiple".
    /// </summary>
    private IEnumerator PreloadElements()
    {
        yield return null;

        canvasTransform.gameObject.SetActive(true);

        foreach (PanelData data in panelDatas)
            foreach (GameObject obj in data.enabledGameObjects)
            {
                if(obj != null)
                obj.SetActive(true);
            }

        yield return null;

        foreach (PanelData data in panelDatas)
            foreach (GameObject obj in data.enabledGameObjects)
            {
                if (obj != null)
                    obj.SetActive(false);
            }

        canvasTransform.gameObject.SetActive(false);
    }

    /// <summary>
    /// Abre o menu no painel {panelNumber}.
    /// </summary>
    /// <param name="panelNumber"></param>
    public void OpenMenu(int panelNumber)
    {
        if (instance == null)
            return;

        if (blockMenuOpen)
            return;

        if (Time.unscaledTime < menuCloseTime + 0.3f)
            return;

        DisablePlayerMovements();

        Time.timeScale = 0.0f;

        EffectHandler.instance.SetAudioPause(true);

        delegate_onGamePause?.Invoke(true);
        gamePaused = true;

        GUIHandler.instance.FadeHudOut(true, false);

        isMenuOpen = true;
        menuGameObject.SetActive(true);
        instance.canvasTransform.gameObject.SetActive(true);

        bestiaryNotificationGameObject.SetActive(PlayerData_Hunt.instance.getShowNotification);

        OpenPanel(panelNumber);

        GlobalParameters.instance.PlayUISep(GlobalParameters.UISepTypes.MenuOpen);
    }
    /// <summary>
    /// Abre o menu no painel definido no inspector deste componente. ("Starting Panel Index")
    /// </summary>
    public void OpenMenu()
    {
        OpenMenu(startingPanelIndex);
    }

    public void EnablePlayerMovements()
    {
        StartCoroutine(LateEnablePlayerMovements());
    }

    IEnumerator LateEnablePlayerMovements()
    {
        RewiredInputAdapter.ChangeControllerMapMode(RewiredInputAdapter.ControllerMapMode.Gameplay, true);

        //Algum bglh de sincroniação nesse input manager
        //O botão "X" ativa o MessageBoardState.Complete caso a sequencia chame o método Control.EnablePlayerMovements no instante em que esse botão é pressionado.
        //Essa chamada do método faz com que o mapa do controlador se altere da Menu para Gameplay, e desse modo o botão X poderá ser reconhecido como um input de Back.
        //O problema é que o botão "X" também controla a função Interactive da Gameplay, e o input é encaminhado erroneamente para o MessageBoardState.Complete.
        //A chamada de método acima deve, por isso, de alguma forma ser acompanhada de um WaitForGetInput.

        yield return new WaitForSeconds(0.1f);

        Character_CustomModule_PlayerController.instance.inputActive = true;
    }

    /// <summary>
    /// Desabilita a movimentação do jogador e a câmera.<br></br>
    /// Esse método deve ser chamado toda vez que o menu for aberto e a movimentação do jogador precisar ser bloqueada.
    /// </summary>
    public void DisablePlayerMovements()
    {
        Character_CustomModule_PlayerController.instance.inputActive = false;
        Character_CustomModule_PlayerController.playerCharacter.moveOrderDirection = 0;

        RewiredInputAdapter.ChangeControllerMapMode(RewiredInputAdapter.ControllerMapMode.Menu, true);
    }

    /// <summary>
    /// Fecha o menu e movimentação é reativada caso esteja desabilitada.
    /// </summary>
    public void CloseMenu()
    {
        if (isMenuOpen == false)
            return;

        GUIHandler.instance.FadeHudIn(true, false);

        isMenuOpen = false;
        instance.canvasTransform.gameObject.SetActive(false);

        foreach (GameObject obj in disableOnPanelChange)
        {
            if (obj.activeSelf)
                obj.SetActive(false);
        }

        menuCloseTime = Time.unscaledTime;

        EnablePlayerMovements();

        Time.timeScale = 1.0f;
        EffectHandler.instance.SetAudioPause(false);

        delegate_onGamePause?.Invoke(false);
        gamePaused = false;

        GlobalParameters.instance.PlayUISep(GlobalParameters.UISepTypes.MenuClose);
    }

    public void ToggleMenu()
    {
        if(isMenuOpen)
        {
            CloseMenu();
        }
        else
        {
            OpenMenu(3);
        }
    }

    /// <summary>
    /// Muda entre paineis.<br></br>
    /// Deve ser usado para bototes.
    /// </summary>
    /// <param name="panelIndex"></param>
    public void OpenPanel(int panelIndex)
    {
        if (panelIndex > panelDatas.Length-1)
            panelIndex = 0;
        if (panelIndex < 0)
            panelIndex = panelDatas.Length -1;

        for (int i = 0; i < panelDatas.Length; i++)
        {
            panelDatas[i].buttonGraphic_selected.SetActive(i == panelIndex);
            panelDatas[i].buttonGraphic_deselected.SetActive(!(i == panelIndex));

            foreach(GameObject obj in panelDatas[i].enabledGameObjects)
                obj.SetActive(i == panelIndex);

            foreach (GameObject obj in panelDatas[i].disabledGameObjects)
                obj.SetActive(!(i == panelIndex));
        }

        foreach (GameObject obj in disableOnPanelChange)
        {
            if (obj.activeSelf)
                obj.SetActive(false);
        }

        if(RewiredInputAdapter.getCurrentInputType != RewiredInputAdapter.InputType.Mouse)
        if(panelDatas[panelIndex].firstSelectedObject != null)
        {
            UISelectionUtilities.instance.LateSelect(panelDatas[panelIndex].firstSelectedObject);
        }

        if (panelIndex == 1 && bestiaryNotificationGameObject.activeSelf)
        {
            PlayerData_Hunt.instance.ClearBestiaryNotification();
            bestiaryNotificationGameObject.SetActive(false);
        }

        currentlyOpenPanel = panelIndex;

        GlobalParameters.instance.PlayUISep(GlobalParameters.UISepTypes.ChangePanel);
    }

    /// <summary>
    /// Abre mapa, caso já esteja aberto, fecha.
    /// </summary>
    public void ToggleMap()
    {
        if (isMenuOpen)
        {
            CloseMenu();
        }
        else
        {
            OpenMenu(2);
        }
    }

    /// <summary>
    /// Abre inventário, caso já esteja aberto, fecha.
    /// </summary>
    public void ToggleInventory()
    {
        if (isMenuOpen)
        {
            CloseMenu();
        }
        else
        {
            OpenMenu(0);
        }
    }

    /// <summary>
    /// Abre a árvore de talentos, caso já esteja aberto, fecha.
    /// </summary>
    public void ToggleTalentTree()
    {
        if (isMenuOpen)
        {
            CloseMenu();
        }
        else
        {
            OpenMenu(1);
        }
    }

    bool blockNextPanel = false;
    bool blockLastPanel = false;
    private void PressedNextPanel(string axisName)
    {
        if (RewiredInputAdapter.GetAxis(axisName) > 0.5f && blockNextPanel == false)
        {
            OpenPanel(currentlyOpenPanel + 1);
            blockNextPanel = true;
        }
        else if(RewiredInputAdapter.GetAxis(axisName) == 0)
        {
            blockNextPanel = false;
        }
    }

    private void PressedPreviousPanel(string axisName)
    {
        if (RewiredInputAdapter.GetAxis(axisName) > 0.5f && blockLastPanel == false)
        {
            OpenPanel(currentlyOpenPanel - 1);
            blockLastPanel = true;
        }
        else if (RewiredInputAdapter.GetAxis(axisName) == 0)
        {
            blockLastPanel = false;
        }
    }

    public void UpdateControlLegend()
    {
    }

    private void OnGameOverlayActivated(GameOverlayActivated_t pCallback)
    {
        if (pCallback.m_bActive != 0)
        {
            if (!isMenuOpen)
                ToggleInventory();
        }
    }

    [Serializable]
    struct PanelData
    {
        [SerializeField] private string panelName;

        [Space()]
        public GameObject buttonGraphic_selected;
        public GameObject buttonGraphic_deselected;

        [Space()]
        public GameObject[] enabledGameObjects;
        public GameObject[] disabledGameObjects;

        public GameObject firstSelectedObject;
    }
}
