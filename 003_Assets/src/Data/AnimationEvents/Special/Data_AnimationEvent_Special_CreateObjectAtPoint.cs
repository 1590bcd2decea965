using System.Collections;
using UnityEngine;


[CreateAssetMenu(menuName = "Data/Animation Event/Special/Create Object At Point")]
public class Data_AnimationEvent_Special_CreateObjectAtPoint : Data_AnimationEvent_Special
{
    enum Point { TargetPosition, OwnerPosition }
    [SerializeField] Point point;
    [SerializeField] GameObject objectPrefab;

    [SerializeField] [Tooltip("If set to more than 0, created object will be destroyed after the defined time elapsed.")]
    float destroyAfterTime = 0f;

    [SerializeField] bool snapToGround = true;
    [SerializeField] [Tooltip("If this is checked, the object wont spawn if no ground was found")]
    bool requireGround = true;
    [SerializeField] [Tooltip("If this is not checked, object creation over passthroughs wont be available.")]
    bool allowPassthroughs = true;
    [SerializeField] [Tooltip("How deep into the ground will object get (Z axis) when snapping over a passthrough ground?")]
    float passthroughGroundDepth = 0.7f;
    [SerializeField] float requiredGroundWidth = 0f;
    [SerializeField] [Tooltip("Offset to apply after creation and ground snapping.")]
    Vector3 offsetPosition = Vector3.zero;
    [SerializeField] Vector3 randomRotation = Vector3.zero;

    [Space]
    [SerializeField] [Tooltip("If checked, another object will be created in the opposite direction.")]
    bool createForBothSides = false;
    [SerializeField] bool offsetUsingFacingDirection = false;

    [SerializeField] [Tooltip("How long to wait per creation?")]
    float creationInterval = 0f;
    
    [SerializeField] [Tooltip("If checked, every created object has 50% chance to have it's X scale multiplied by -1.")]
    bool perIterationChanceToFlip = false;

    [Space]
    [SerializeField] int creationTimes = 1;
    [SerializeField][Tooltip("If creation times is higher than 1, then what position different will each creation have?")] 
    Vector3 perIterationOffset = Vector3.right;

    [Space]
    [SerializeField] AffectTargets damagerTargets;
    [SerializeField] CommonHitParameters damagerHitParameters;

    bool showPerIterationOffset { get { return creationTimes > 1; } }

    public override void Execute(CharacterHandler caster)
    {
        if (objectPrefab == null)
        {
            Debug.LogError("Data_AnimationEvent_Special_CreateObjectAtPoint: ObjectPrefab equals to null.");
            return;
        }

        if(creationInterval == 0f)
        {
            for (int i = 0; i < Mathf.Max(creationTimes, 1); i++)
            {
                Create(caster, i);
            }
            return;
        }

        caster.StartCoroutine(CreationTimesRoutine(caster));
    }

    IEnumerator CreationTimesRoutine(CharacterHandler caster)
    {
        for (int i = 0; i < Mathf.Max(creationTimes, 1); i++)
        {
            Create(caster, i);
            yield return new WaitForSeconds(creationInterval);
        }
    }
    void Create(CharacterHandler caster, int index)
    {
        //where the box is going to be created?
        //choose the vectors
        Vector3 pos = Vector3.zero;
        Transform groundCol = null;
        LayerMask mask = GlobalParameters.instance.getAllGroundMask;

        //for all 2 sides if is neccesary, first iteration double forward back and second forward (if the creator is facing left).
        for (int i = 0; i < (createForBothSides ? 2 : 1); i++)
        {
            //point choice
            switch (point)
            {
                //if point is target position, then grab attack's target transform position
                case Point.TargetPosition:

                    //the target character's transform position, if any
                    if (!caster.getIsPlayer)
                        if (caster.getAiController.getAiKnowledge.currentTarget != null)
                            pos = caster.getAiController.getAiKnowledge.currentTarget.transform.position;
                    break;

                //if point is the owner's position, then grab it's position
                case Point.OwnerPosition:

                    //the owner position, it's always going to be the owner's transform position
                    pos = caster.transform.position;
                    break;

                default:
                    break;
            }

            pos = new Vector3(pos.x, pos.y);
            if (pos == Vector3.zero) return;


            //snap position to ground
            if (snapToGround)
            {
                if (Physics.Raycast(pos + Vector3.up * 0.5f, Vector3.down, out RaycastHit rayHit, 10f + caster.getCharacterData.othersModule.characterHeight, mask))
                {
                    if (rayHit.collider.CompareTag("Safe Ground")) return;

                    pos = rayHit.point;

                    if (passthroughGroundDepth > 0f && rayHit.collider.gameObject.layer == LayerMask.NameToLayer("Passthrough Ground"))
                    {
                        if (!allowPassthroughs)
                            return;
                        pos += Vector3.forward * passthroughGroundDepth;
                    }
                        
                    groundCol = rayHit.collider.transform;
                }
                else if (requireGround == true) return;
            }

            //should the cast require ground width?
            if (requiredGroundWidth > 0f)
            {
                //have a start origin attempt
                Vector3 startOrigin = pos;

                //how many attempts to find the ground to the left or the right, altering per iteration
                int groundFindAttempts = 6;
                int iterationDir = 1;
                for (int j = 0; j < groundFindAttempts; j++)
                {
                    //try finding the ground in both a radius up and down
                    if (Physics.Raycast(startOrigin + Vector3.up * 0.25f + Vector3.right * requiredGroundWidth, Vector3.down, 0.5f, (int)mask)
                        && Physics.Raycast(startOrigin + Vector3.up * 0.25f - Vector3.right * requiredGroundWidth, Vector3.down, 0.5f, (int)mask))
                    {
                        //if a ground was found on both sides, then use that origin
                        pos = startOrigin;
                        break;
                    }
                    else
                    {
                        //if no ground was found on either side, then alter the current start origin trying to find ground to the right or left of the starter pos.
                        startOrigin += Vector3.right * (float)iterationDir * (float)j * requiredGroundWidth;
                        iterationDir *= -1;
                    }
                }
            }


            //apply position offset, and offset it depending on iteration for multiple hits
            Vector3 calculatedOffsetPosition = offsetPosition;
            if (creationTimes > 1 && index > 0)
                calculatedOffsetPosition += index * perIterationOffset;


            if (offsetUsingFacingDirection)
                calculatedOffsetPosition = new Vector3(calculatedOffsetPosition.x * caster.getFacingDirection, calculatedOffsetPosition.y, calculatedOffsetPosition.z);

            bool flippedX = false;

            //based on the first animation from the current animation, flip if is needed
            string curAnimClip = "";
            if (caster.getCharacterAnimator.GetCurrentAnimatorClipInfo(0).Length > 0)
                curAnimClip = caster.getCharacterAnimator.GetCurrentAnimatorClipInfo(0)[0].clip.name;
            else
                curAnimClip = caster.getCharacterAnimator.GetNextAnimatorClipInfo(0)[0].clip.name;

            if (curAnimClip.Contains("_Left"))
            {
                calculatedOffsetPosition = new Vector3(calculatedOffsetPosition.x * -1f, calculatedOffsetPosition.y, calculatedOffsetPosition.z);
                flippedX = true;
            }


            if (i == 1)
            {
                calculatedOffsetPosition = new Vector3(calculatedOffsetPosition.x * -1f, calculatedOffsetPosition.y);
            }

            pos += calculatedOffsetPosition;

            //instantiate the damager
            GameObject go = Instantiate(objectPrefab, pos, Quaternion.identity);

            //chance to flip
            if(perIterationChanceToFlip && Random.value > 0.5f)
            {
                go.transform.localScale = new Vector3(go.transform.localScale.x * -1f, go.transform.localScale.y, go.transform.localScale.z);
            }

            //if ground was found, then set as the parent of said ground transform
            //otherwise, its going to set the parent as its character's parent transform
            if (groundCol != null)
                go.transform.parent = groundCol;
            else
                go.transform.parent = caster.transform.parent;
            

            //if needed, flip the game object as well
            if (flippedX)
            {
                go.transform.localScale = new Vector3(go.transform.localScale.x * -1f, go.transform.localScale.y, go.transform.localScale.z);
            }

            //set owner character
            go.SendMessage("SetOwnerCharacter", caster, SendMessageOptions.DontRequireReceiver);

            //adjust rotation
            if (randomRotation != Vector3.zero)
                go.transform.eulerAngles += new Vector3(Random.Range(-randomRotation.x, randomRotation.x),
                    Random.Range(-randomRotation.y, randomRotation.y),
                    Random.Range(-randomRotation.z, randomRotation.z));

            //configure the damager's properly
            Volume_DamageZone[] dzs = go.GetComponentsInChildren<Volume_DamageZone>(true);

            if (dzs.Length != 0)
            {
                foreach (Volume_DamageZone dz in dzs)
                {
                    dz.SetOwnerCharacter(caster);
                    dz.targets = damagerTargets;
                    dz.hitParameters = damagerHitParameters;
                }
            }



            //destroyer
            if (destroyAfterTime > 0f)
            {
                Destroy(go, destroyAfterTime);
            }
        }
    }
}
