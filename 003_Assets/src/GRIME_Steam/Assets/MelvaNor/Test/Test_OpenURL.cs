/*
 * Opens the serialized url in the system's default handler whenever OpenURL is invoked.
 */
using UnityEngine;
public class Test_OpenURL : MonoBehaviour
{
	[SerializeField] private string url;
	public void OpenURL()
	{
		Application.OpenURL(url);
	}
}
