/*
 * Runs an endless looping elevator built from stacked sections under partsCarrier. Each frame,
 * every part moves along local up by movementSpeed; a part that passes the top limit is moved one
 * sectionHeight below the lowest part, and one passing the bottom limit goes above the highest, so
 * the column recycles. The child order is taken as bottom to top, and the top and bottom markers
 * advance cyclically through that list. Movement can wait for a startup delay and be toggled
 * through SetFunctionality.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ModularElevator : MonoBehaviour
{
    public float movementSpeed = 2f;
    [SerializeField]
    private float movementStartDelay = 0f;

    [Space(20)]
    [SerializeField]
    private Object elevatorPrefab;
    [Space]
    [SerializeField]
    private float sectionHeight = 8.5f;
    [SerializeField][Range(0f, 1f)]
    private float elevatorOffset = 0f;
    
    [Space]
    [SerializeField][ReadOnly]
    private Transform upPoint;
    [SerializeField][ReadOnly]
    private Transform downPoint;
    [SerializeField][ReadOnly]
    private Transform partsCarrier;

    private List<Transform> elevatorParts = new List<Transform>();
    private Transform furtherstPart_top;
    private Transform furtherstPart_bottom;
    private float lastDownPointY;
    private bool isActive = true;

    private void Awake()
    {
        // Disabling here keeps Start from indexing an empty part list.
        if(partsCarrier.childCount == 0)
        {
            gameObject.SetActive(false);
        }
    }

    void Start()
    {
        foreach (Transform item in partsCarrier)
        {
            elevatorParts.Add(item);
        }
        furtherstPart_top = elevatorParts[elevatorParts.Count - 1];
        furtherstPart_bottom = elevatorParts[0];

        if (movementStartDelay > 0) {
            isActive = false;
            StartCoroutine(StartupDelay(movementStartDelay));
        }
    }
    void Update()
    {
        UpdateMovement();
    }

    private void UpdateMovement()
    {
        // Nothing moves while inactive or while time is paused.
        if (!isActive || Time.deltaTime == 0) return;

        //Move all the parts
        for (int i = 0; i < elevatorParts.Count; i++)
        {
            elevatorParts[i].localPosition += Vector3.up * movementSpeed * Time.deltaTime;
        }

        //Check position of every part
        for (int i = 0; i < elevatorParts.Count; i++)
        {
            if (movementSpeed > 0 && elevatorParts[i].localPosition.y > upPoint.localPosition.y)
            {
                elevatorParts[i].localPosition = furtherstPart_bottom.localPosition - Vector3.up * sectionHeight;
                furtherstPart_bottom = elevatorParts[i];
                // The new top is the previous list entry cyclically: with 3 parts, recycling index
                // 0 makes index 2 the top.
                furtherstPart_top = elevatorParts[(i + elevatorParts.Count - 1) % elevatorParts.Count];
            }
            else if (movementSpeed < 0 && elevatorParts[i].localPosition.y < downPoint.localPosition.y - sectionHeight * elevatorOffset)
            {
                elevatorParts[i].localPosition = furtherstPart_top.localPosition + Vector3.up * sectionHeight;
                furtherstPart_top = elevatorParts[i];
                // The new bottom is the next list entry, wrapping from the last index to 0.
                furtherstPart_bottom = elevatorParts[(i + 1) % elevatorParts.Count];
            }
        }
    }

    private IEnumerator StartupDelay(float time)
    {
        yield return new WaitForSeconds(time);
        isActive = true;
    }

    public void SetFunctionality(bool isActive)
    {
        this.isActive = isActive;
    }
}
