/*
 * Lists the clinic's clients as one selectable row per animal, lets the user filter them, and
 * starts a consultation or chat for the selected row. Enabling the panel loads all clients and
 * clears the filter fields. Filter rebuilds the query from the non-empty fields. Each reload
 * clears the selection and disables both action buttons until a row is selected.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Sirenix.OdinInspector;
using UnityEngine.Events;

public class ClientsManager : SerializedMonoBehaviour
{
    /// <summary>
    /// Keys are query parameter names, filled in the inspector through the Odin serialized
    /// dictionary.
    /// </summary>
    public Dictionary<string, TMP_InputField> fields = new Dictionary<string, TMP_InputField>();

    public RowContact rowContactPrefab;
    public Transform listTransform;
    public CreateConsultation createConsultation;
    public Button createConsultButton;

    [SerializeField]
    private Button createChatButton;
    [SerializeField]
    private CreateChat chatCreator;

    RowContact currentlySelected;


    private void OnEnable()
    {
        ClinicManager.Instance.GetClients(FeedClients, "");

        foreach (var pair in fields)
        {
            pair.Value.text = "";
        }
    }

    public void Filter()
    {
        // Example: a field "city" holding "a b" plus an empty field gives ?city=a%20b. The
        // trailing & is cut, and no filled field gives an empty string.
        string concatenated = "?";
        foreach (var pair in fields)
        {
            if (!string.IsNullOrEmpty(pair.Value.text))
            {
                concatenated += pair.Key + "=" + System.Uri.EscapeDataString(pair.Value.text) + "&";
            }
        }

        if (concatenated != "?")
        {
            concatenated = concatenated.Substring(0, concatenated.Length - 1);
        }
        else
        {
            concatenated = "";
        }

        ClinicManager.Instance.GetClients(FeedClients, concatenated);
    }

    void FeedClients(List<Client> clients)
    {
        // Old rows are about to be destroyed, so the selection is dropped first.
        currentlySelected = null;
        createConsultButton.interactable = createChatButton.interactable = false;

        for (int i = listTransform.childCount - 1; i >= 0; i--)
        {
            Destroy(listTransform.GetChild(i).gameObject);
        }

      

        foreach (var c in clients)
        {
            // An owner with no animals gets no row.
            foreach (var animal in c.animals)
            {
                Debug.Log(c.GetFormattedName(true));
                var r = Instantiate(rowContactPrefab, listTransform);
                r.FeedContact(animal, c, Select);
            }
        }


    }

    void Select(RowContact contact)
    {
        currentlySelected?.SelectedFeedback(false);
        currentlySelected = contact;
        currentlySelected.SelectedFeedback(true);
        createConsultButton.interactable = createChatButton.interactable = true;
    }

    public void CreateConsultation()
    {
        if (currentlySelected != null)
        {
            createConsultation.Init(currentlySelected.animal, currentlySelected.owner);
        }
    }

    public void CreateChatForClient()
    {
        if (currentlySelected != null)
        {
            chatCreator.EnableAndSort(currentlySelected.animal.name, currentlySelected.owner.lastname);
        }
    }

}
