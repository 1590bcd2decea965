/*
 * Shows floating damage numbers from a fixed pool of text objects cloned in Start from a sample.
 * PopDamageText takes a free pooled text, merges into it any live text of the same group, and adds
 * it to the update list. Update then drifts each live text, starts its fade once the lifetime
 * passes, and returns it to the pool when the fade clip ends. The HUD toggle event switches new
 * pops on or off.
 */
using System.Collections.Generic;
using UnityEngine;
using TMPro;

public class CombatTextHandler : MonoBehaviour
{
    public static CombatTextHandler instance;

    [SerializeField] private float textLifetime = 1.5f;

    [SerializeField] private int damageTextsAmount = 10;

    [SerializeField] private Color textColor_PlayerDamage = Color.red;

    [SerializeField] private Transform textsParent;

    [SerializeField] private Transform damageTextSample;

    private Color textColor_NormalDamage = Color.white;

    private bool showCombatText = true;

    /// <summary>
    /// Whole pool; a text is free whenever it is not in toUpdateDamageTexts.
    /// </summary>
    private List<CombatText> damageTexts = new List<CombatText>();

    private List<CombatText> toUpdateDamageTexts = new List<CombatText>();

    private void Start()
    {
        instance = this;
        textColor_NormalDamage = damageTextSample.GetComponentInChildren<TextMeshPro>().color;
        for (int i = 0; i < damageTextsAmount; i++)
        {
            GameObject textObject = Instantiate(damageTextSample.gameObject, textsParent.position, Quaternion.identity);
            textObject.transform.parent = textsParent;
            CombatText newDT = new CombatText();
            newDT.gameObject = textObject;
            newDT.text = textObject.GetComponentInChildren<TextMeshPro>();
            newDT.animator = textObject.GetComponentInChildren<Animator>();
            newDT.gameObject.SetActive(false);
            damageTexts.Add(newDT);
        }

        // The sample only serves as a template and is removed once the clones exist.
        Destroy(damageTextSample.gameObject);

        GUIHandler.instance.delegate_OnHudToggle += ToggleHud;
    }

    private void Update()
    {
        for (int i = 0; i < toUpdateDamageTexts.Count; i++)
        {
            toUpdateDamageTexts[i].gameObject.transform.position += new Vector3(0, 0.1f * Time.deltaTime, 0.1f * Time.deltaTime);

            // -1 marks a time as unset. fadeTime becomes -1 once fading starts, and disableTime
            // stays -1 until then.
            if (toUpdateDamageTexts[i].fadeTime != -1f && Time.time >= toUpdateDamageTexts[i].fadeTime)
                toUpdateDamageTexts[i].Fade();

            if (toUpdateDamageTexts[i].disableTime != -1f && Time.time >= toUpdateDamageTexts[i].disableTime)
            {
                toUpdateDamageTexts[i].gameObject.SetActive(false);
                // Stepping i back keeps the element that slides into this slot from being skipped.
                toUpdateDamageTexts.RemoveAt(i);
                i--;
            }
        }
    }

    private void ToggleHud(bool isVisible)
    {
        showCombatText = isVisible;
    }


    public void PopDamageText(Vector3 position, float amount, string groupName, bool damagedPlayer = false)
    {
        if (!showCombatText)
            return;

        // Amounts of 1 or less never show.
        if (amount <= 1)
            return;

        if ((damagedPlayer && !GameSettings.showEnemyDamage) || (!damagedPlayer && !GameSettings.showPlayerDamage))
            return;

        CombatText cT = null;
        foreach (CombatText dT in damageTexts)
		{
            if (!toUpdateDamageTexts.Contains(dT))
            {
                cT = dT;
                break;
            }
        }

        // When every pooled text is live, the hit is dropped and the pool does not grow.
        if (cT == null)
            return;

        cT.gameObject.SetActive(true);
        cT.gameObject.transform.position = position;

        cT.group = groupName;
        cT.animator.Play("Pop", 0, 0);
        // Restarts Pop from time zero and applies it at once, so a reused text does not keep its
        // old pose.
        cT.animator.Update(0);
        cT.fadeTime = Time.time + textLifetime;
        cT.disableTime = -1f;
        cT.amount = amount;
        // Merging: if a live text of this group shows 5 and the new hit is 3, the old text fades
        // and the new one shows 8. Fade clears the group, so each old text is summed only once.
        foreach (CombatText uT in toUpdateDamageTexts)
        {
            if (uT.group == groupName)
            {
                uT.group = "";
                uT.Fade();
                cT.amount += uT.amount;
            }
        }
        // The cast truncates, so 7.9 shows as 7.
        cT.text.text = "" + (int)cT.amount;
        cT.text.color = (damagedPlayer) ? textColor_PlayerDamage : textColor_NormalDamage;

        toUpdateDamageTexts.Add(cT);

    }


    [System.Serializable]
    public class CombatText
    {
        public GameObject gameObject;
        public TextMeshPro text;
        public Animator animator;
        public float amount;
        public string group;
        public float fadeTime;
        public float disableTime;

        public void Fade()
		{
            animator.Play("Fade");
            animator.Update(0);
            // Updating the animator first makes the state info refer to the Fade clip, so
            // disableTime lands at the end of that clip. Clearing fadeTime stops Update from
            // calling Fade again.
            disableTime = Time.time + animator.GetCurrentAnimatorStateInfo(0).length;
            group = "";
            fadeTime = -1f;
		}
    }
}
