/*
 * Fades a material's _TintColor alpha depending on whether frontal-ground geometry lies between
 * the player's body and this object. When the line is blocked the object goes fully opaque, and
 * when it is clear it fades out. The ray test runs at most about every 0.15 s. Fading runs every
 * frame while the renderer is visible, and it is faster the more the player moves.
 */
using UnityEngine;

public class Effect_FadingByLos : MonoBehaviour
{
    [SerializeField] private float fadingSpeed = 3f;
    [SerializeField] private float objectScale = 1.5f;

    private Material mat;
    private Transform cameraTransform;
    private Color currentColor;
    private Renderer fadeRenderer;
    private RaycastHit hit;
    private Transform playerTransform;
    private bool isVisible = true;
    private CharacterMovementHandler playerMovementHandler;
    private LayerMask frontalGroundMask;
    private float lastCheckTime;

    private void Start()
    {
        fadeRenderer = GetComponent<Renderer>();
        if(fadeRenderer == null) {
            Debug.LogError("You have added the FadingByLos component to an object without a renderer. This is bad, mkay?");
            gameObject.SetActive(false);
            return;
        }

        mat = GetComponent<Renderer>().material;
        currentColor = mat.GetColor("_TintColor");

        cameraTransform = Camera.main.transform;
        playerTransform = Character_CustomModule_PlayerController.playerCharacter.transform;

        playerMovementHandler = Character_CustomModule_PlayerController.playerCharacter.getMovementHandler;

        frontalGroundMask = GlobalParameters.instance.getFrontalGroundMask;
    }

    void Update()
    {
        if(!fadeRenderer.isVisible) {
            return;
        }

        // Player body raycast check
        if(Time.time - lastCheckTime > 0.15f) {
            lastCheckTime = Time.time;
            // The distance is shortened by objectScale so the ray stops short of this object. At 4
            // units with objectScale 1.5 the ray covers 2.5 units. Within objectScale the check
            // counts as clear and the object fades out.
            float distanceFromCheck = Vector3.Distance(transform.position, playerTransform.position + Vector3.up / 2f);
            distanceFromCheck -= objectScale;
            if(distanceFromCheck > 0f &&
                Physics.Raycast(playerTransform.position + Vector3.up / 2f, transform.position - playerTransform.position, out hit, distanceFromCheck, frontalGroundMask, QueryTriggerInteraction.Ignore))
            {
                isVisible = true;
            }
            else {
                isVisible = false;
            }
        }

        // Fading
        if((isVisible && currentColor.a != 1f) || (!isVisible && currentColor.a != 0f)) {
            // The fade rate per second is 0.25 + fadingSpeed * (input length * 20 + speed / 3).
            // Standing still gives 0.25, a full fade over 4 s. An input length of 1 with
            // fadingSpeed 3 adds 60 on top of that.
            float targetAlphaChange = playerMovementHandler.currentMovementVector.magnitude * 20f + playerMovementHandler.getRigidbody.velocity.magnitude / 3f;
            currentColor = new Color(currentColor.r, currentColor.g, currentColor.b,
                Mathf.MoveTowards(currentColor.a, isVisible ? 1 : 0, (0.25f + fadingSpeed * targetAlphaChange) * Time.deltaTime));

            mat.SetColor("_TintColor", currentColor);
        }
    }
}
