using TMPro;
using UnityEngine;

[RequireComponent(typeof(TextMeshProUGUI))]
public class UI_InputizeText : MonoBehaviour
{
    [SerializeField, Tooltip("Size of controller icons; -1 keeps the text's size.")] private int spriteSize = -1;

    private TextMeshProUGUI textComponent;
    private string sourceText;
    private string inputizedText;

    private void OnEnable()
    {
        RewiredInputAdapter.delegate_OnInputTypeChange += OnInputTypeChange;
        Refresh();
    }
    private void OnDisable()
    {
        RewiredInputAdapter.delegate_OnInputTypeChange -= OnInputTypeChange;
    }

    // Re-reads the text unless it is still the one written here, then writes it with its action tags replaced.
    public void Refresh()
    {
        if (textComponent == null) textComponent = GetComponent<TextMeshProUGUI>();
        if (textComponent.text != inputizedText) sourceText = textComponent.text;
        inputizedText = RewiredInputAdapter.InputizeText(sourceText, spriteSize);
        textComponent.text = inputizedText;
    }

    // Sent by the message banner (UIMessageHandler) after it writes this text.
    private void RefreshCurrentText()
    {
        Refresh();
    }

    private void OnInputTypeChange(RewiredInputAdapter.InputType newInputType)
    {
        Refresh();
    }
}
