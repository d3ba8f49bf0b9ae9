using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Polls the chat list every 30 seconds, caches the result and notifies subscribers.
/// </summary>
public class TchatsLister : MonoBehaviour
{
	private bool shouldCheck = false;
	private JSONObject tchatsObject;
	private List<TchatMetadata> tchatsList;

	private Coroutine checkingCoroutine;

	[SerializeField] private GameObject tchatsNotification;

	public System.Action<List<TchatMetadata>> UpdatedCallback;

	private bool isExpecting = false;

    [SerializeField] private GameObject noActiveTchats;

	/// <summary>
	/// Polling starts each time the lister is enabled. The null check avoids starting a second loop.
	/// </summary>
	void OnEnable()
	{
		shouldCheck = true;
		if (checkingCoroutine == null)
			checkingCoroutine = StartCoroutine(RegularCheck());
	}

    /// <summary>
    /// Removing before adding keeps a callback from being registered twice. Cached data is
    /// delivered at once if present.
    /// </summary>
    public void SubscribeAndTriggerUpdatedCallback(System.Action<List<TchatMetadata>> callback)
	{
        Debug.Log("TRY SUBSCRIBE");
        // On détache le callback par sécurité, de toute instance qui auraient pu rester

		this.UpdatedCallback -= callback;

		// On rattache

		this.UpdatedCallback += callback;

		// Si la cache des conversations est remplie (checker à des moments réguliers)

		if (this.tchatsList != null)
		{
			// On fait la mise à jour des conversations
			this.UpdatedCallback(this.tchatsList);
		}
		else
		{
			this.UpdateChats();
		}
	}
	private void OnDisable()
	{
		shouldCheck = false;
		StopCoroutine(checkingCoroutine);
		checkingCoroutine = null;
	}

	IEnumerator RegularCheck()
	{
		while (shouldCheck)
		{
			// isExpecting blocks overlapping requests while a reply is pending.
			if (!isExpecting)
			{
				isExpecting = true;
				UpdateChats();
            }
			yield return new WaitForSeconds(30f);
		}
	}

	public void UpdateChats()
	{
		// Get the chats for this user
		GalraVoRequests.GetTchats(
			x =>
			{
				// Cleared first so the next tick can request again even when the reply is
				// unchanged.
				isExpecting = false;

				// Si le retour n'est pas différent de l'objet existant (string == string)
				if (tchatsObject != null && string.Compare(tchatsObject.ToString(), x.ToString(), System.StringComparison.Ordinal) == 0)
				{
					// An identical reply, compared as text, skips rebuilding and leaves
					// subscribers unnotified.
					return;
				}

				// On peuple l'objet de tchats existant
				tchatsObject = x;
				// A fresh list replaces the cache instead of clearing it, so lists already handed
				// to subscribers are not modified.
				tchatsList = new List<TchatMetadata>();

				bool hasUnreadMessages = false;

				tchatsObject.GetField("data",
					data =>
					{
						// On fait le traitement des tchats disponibles

						if (data.list.Count != 0)
						{
							// Pour chaque objet tchat dans la liste de tchats
							foreach (JSONObject json in data.list)
							{
								var tchatData = TchatMetadata.FromJSON(json);
								tchatsList.Add(tchatData);

								// S'il y a des messages non lus, on affiche la notification des messages non lus
								if (tchatData.hasUnreadMessages)
									hasUnreadMessages = true;
                            }
						}

						// The empty-state object shows only when the server returned no chats.
						if (noActiveTchats != null)
							noActiveTchats.SetActive(data.list.Count == 0);

                        // Unread messages

						if (tchatsNotification != null) tchatsNotification.SetActive(hasUnreadMessages);

						// Subscribers are notified on every changed reply, even an empty one.
						UpdatedCallback?.Invoke(tchatsList);
					},
					JSONUtilities.FailedGetField
				);
			},
			e =>
			{
				// A failed reply also lets the next tick request again.
				isExpecting = false;
				InterfaceManager.Instance.ShowError(e);
			}
		);

	}

	public void Unsubscribe(System.Action<List<TchatMetadata>> feedTchats)
	{
		UpdatedCallback -= feedTchats;
	}

	public void ForceUpdate()
	{
		UpdateChats();
	}
}
