/*
 * Declares the fields for showing versioned texts: character data, an animator, an audio source
 * with two health clips, and string IDs for old, new and fiend messages. No behaviour is defined.
 */
using UnityEngine;

public class GE_Trawletariat_Texts : MonoBehaviour
{
	[SerializeField]
	private GameObject[] versionTexts;

	[SerializeField]
	private Data_Character data;

	[SerializeField]
	private Animator anim;

	[SerializeField]
	private AudioSource audioSource;

	[SerializeField]
	private AudioClip trawOldHealth;

	[SerializeField]
	private AudioClip trawNewHealth;

	[SerializeField]
	private string[] id_oldMessages;

	[SerializeField]
	private string[] id_newMessages;

	[SerializeField]
	private string id_fiendMessage;

	private int index;
}
