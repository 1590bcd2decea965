using System.Collections;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Keeps a menu element selected while playing with a controller, restoring the previous selection or picking a new one
/// </summary>
public class UISelectionUtilities : MonoBehaviour
{
    public static UISelectionUtilities instance;

    float lateSelectTime;
    GameObject lateSelectGO;

    float nextCheckTime;

    GameObject previousSelectee;
    bool enableAutoSelectionWithKBM;



    void Awake()
    {
        instance = this;
    }

    void OnEnable()
    {
        StartCoroutine(UpdateRoutine());
    }

    IEnumerator UpdateRoutine()
    {
        while (true)
        {
            yield return new WaitForEndOfFrame();

            // Remember the last selected object
            if (EventSystem.current.currentSelectedGameObject != null && EventSystem.current.currentSelectedGameObject != previousSelectee)
            {
                previousSelectee = EventSystem.current.currentSelectedGameObject;
            }

            // Unselect items if they aren't active
            if (
                RewiredInputAdapter.getCurrentInputType == RewiredInputAdapter.InputType.KeyboardMouse
                &&
                EventSystem.current.currentSelectedGameObject != null
                &&
                EventSystem.current.currentSelectedGameObject.activeInHierarchy == false)
            {
                EventSystem.current.SetSelectedGameObject(null);
            }

            LateSelectHandler();
            MaintainControllerSelection();
        }
    }


    /// <summary>
    /// Selects the pending late selection once its delay has passed
    /// </summary>
    void LateSelectHandler()
    {
        // LateSelect function
        if (lateSelectGO != null && Time.unscaledTime > lateSelectTime + 0.2f)
        {
            EventSystem.current.SetSelectedGameObject(lateSelectGO);
            lateSelectGO = null;
        }
    }

    void MaintainControllerSelection()
    {
        if (RewiredInputAdapter.getCurrentInputType == RewiredInputAdapter.InputType.KeyboardMouse && enableAutoSelectionWithKBM == false)
        {
            return;
        }

        if (Time.unscaledTime < nextCheckTime)
        {
            return;
        }

        if (EventSystem.current.currentSelectedGameObject == null
            || (EventSystem.current.currentSelectedGameObject != null && EventSystem.current.currentSelectedGameObject.activeInHierarchy == false))
        {
            if (lateSelectGO == null)
            {
                if (previousSelectee != null && previousSelectee.activeInHierarchy == true)
                {
                    LateSelect(previousSelectee);
                }
                else
                {
                    AutoSelection();
                }
            }
        }

        nextCheckTime = Time.unscaledTime + 0.2f;
    }


    /// <summary>
    /// Finds the highest element in an UI container
    /// </summary>
    public void AutoSelection()
    {
        Selectable[] selectables = GameObject.FindObjectsOfType<Selectable>();
        Selectable recomendedTarget = null;

        if (selectables.Length == 0)
        {
            this.nextCheckTime = 1;
            return;
        }

        foreach (var item in selectables)
        {
            //In case that the object is active in hierarchy
            if (item.gameObject.activeInHierarchy)
            {
                //In case there's no target, or the new target is higher (in the case two objects have the same height, it will check horizontal position)
                if (recomendedTarget == null || item.transform.position.y > recomendedTarget.transform.position.y || (item.transform.position.y == recomendedTarget.transform.position.y && item.transform.position.x < recomendedTarget.transform.position.x))
                {
                    //In the case it's viable as new target
                    if (item.IsInteractable() && !item.gameObject.tag.Equals("UI Dont Autoselect"))
                    {
                        recomendedTarget = item;
                    }
                }
            }
        }

        if (recomendedTarget != null)
        {
            LateSelect(recomendedTarget.gameObject);
        }
    }


    /// <summary>
    /// When you whant to change the selection with a little bit of delay to let elements appear on screen (it can be used to simulate a small processing delay)
    /// </summary>
    public void LateSelect(GameObject target)
    {
        lateSelectTime = Time.unscaledTime;
        lateSelectGO = target;
    }

    public void SetEnableAutoSelectionWithKBM(bool value)
    {
        if (enableAutoSelectionWithKBM == value)
        {
            return;
        }

        enableAutoSelectionWithKBM = value;

        if (value == true)
        {
            AutoSelection();
        }
        else
        {
            EventSystem.current.SetSelectedGameObject(lateSelectGO);
            lateSelectGO = null;
        }
    }
}
