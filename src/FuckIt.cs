/*
 * Declares an edit-mode component whose only method has an empty body.
 */
using DG.Tweening;
using UnityEngine;

[ExecuteInEditMode]
public class FuckIt : MonoBehaviour
{
	private void TryDisplayDate()
	{
	}
}
