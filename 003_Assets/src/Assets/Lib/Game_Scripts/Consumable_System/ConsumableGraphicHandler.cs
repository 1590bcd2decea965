/*
 * Tears down a consumable's visuals by hiding the graphic, playing a detached destroy particle and
 * a sound, then destroying the object after lifetime seconds. This runs on demand, or on
 * destruction when persistantEffectTrigger is set.
 */
using UnityEngine;

public class ConsumableGraphicHandler : MonoBehaviour
{
    [SerializeField] private float lifetime = 10;

    [SerializeField] private Transform graphic;

    [SerializeField] private ParticleSystem destroyPS;

    [SerializeField] private EffectHandler.CommonSoundData destroySound;

    [SerializeField] private bool persistantEffectTrigger;


    public void DestroyGraphic()
	{
        OnDestroyGraphic();
    }


	private void OnDestroy()
	{
		if (persistantEffectTrigger)
            OnDestroyGraphic();
    }


    private void OnDestroyGraphic()
	{
        if (graphic != null)
            graphic.gameObject.SetActive(false);

        if (destroyPS != null)
        {
            // Reparenting under the effect handler lets the particles outlive this object.
            destroyPS.transform.parent = EffectHandler.instance.transform;
            destroyPS.Play();
            Destroy(destroyPS.gameObject, lifetime);
        }

        EffectHandler.instance.PlayCommonSoundEffectAtPoint(transform.position, destroySound);

        Destroy(gameObject, lifetime);
    }
}
