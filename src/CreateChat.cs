/*
 * Lets the user pick one of a client's animals, a vet, a price and a duration, then sends a new
 * chat request. OnEnable loads clients through ClinicManager and fills the vet dropdown. The
 * callback FeedClients builds one RowContact row per animal, and SortClients rebuilds the rows
 * from that cached list using the two filter fields. Row clicks call Select, which keeps the
 * single current selection that CheckValidButton and CreateNewChat read. EnableAndSort opens the
 * panel and leaves a one-shot callback that FeedClients runs after loading, to filter the rows and
 * auto-select one.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class CreateChat : MonoBehaviour
{
    public RowContact rowContactPrefab;
    public Transform listTransform;
    public Button createChatButton;

    public TMP_InputField priceField;
    public TMP_InputField durationField;
    public TMP_Dropdown vets;

    /// <summary>
    /// Maps each vet's "first last" display name to its id, so the dropdown's selected text can be
    /// turned back into an id. Two vets with the same name share one key, and the later id wins.
    /// </summary>
    private Dictionary<string, int> veterinariesDico;

    void OnEnable()
    {
        ClinicManager.Instance.GetClients(FeedClients, "");
        veterinariesDico = new Dictionary<string, int>();
        List<Veterinary> veterinaries = ClinicManager.Instance.GetVets();

        List<TMP_Dropdown.OptionData> options = new List<TMP_Dropdown.OptionData>();
        foreach(Veterinary v in veterinaries)
        {
            string veterinaryName = v.firstname + " " + v.lastname;
            veterinariesDico[veterinaryName] = v.id;
            options.Add(new TMP_Dropdown.OptionData(veterinaryName));
        }
        // Filters and inputs are emptied without firing their value-changed listeners.
        clientSortField.SetTextWithoutNotify("");
        animalSortField.SetTextWithoutNotify("");
        priceField     .SetTextWithoutNotify("");
        durationField  .SetTextWithoutNotify("");
        vets.options = options;
    }

    /// <summary>
    /// Last list received by FeedClients. SortClients filters this cache and does not reload it.
    /// </summary>
    List<Client> clientsList;

    [SerializeField] public TMP_InputField clientSortField;
    [SerializeField] public TMP_InputField animalSortField;

    public void SortClients()
    {
        // The rows are rebuilt, so the old selection goes with them.
        currentlySelected = null;
        CheckValidButton();
        for (int i = listTransform.childCount - 1; i >= 0; i--)
        {
            Destroy(listTransform.GetChild(i).gameObject);
        }
        foreach (Client c in clientsList)
        {
            // An empty filter matches every client. Otherwise the filter must be a
            // case-insensitive substring of either the first or the last name, so "an" matches a
            // last name containing "AN".
            if (string.IsNullOrEmpty(clientSortField.text) || c.firstname.ToLower().Contains(clientSortField.text.ToLower()) || c.lastname.ToLower().Contains(clientSortField.text.ToLower()))
            {
                // Rows are per animal, so a client with no animals yields no row. The animal
                // filter then narrows that client's animals.
                foreach (Animal a in c.animals)
                {
                    if (string.IsNullOrEmpty(animalSortField.text) || a.name.ToLower().Contains(animalSortField.text.ToLower()))
                    {
                        Instantiate(rowContactPrefab, listTransform).FeedContact( a,c, Select);
                    }
                }
            }
        }
    }

    void FeedClients(List<Client> clients)
    {
        clientsList = clients;
        currentlySelected = null;
        CheckValidButton();
        for (int i = listTransform.childCount - 1; i >= 0; i--)
        {
            Destroy(listTransform.GetChild(i).gameObject);
        }
        foreach (Client c in clients)
        {
            foreach (Animal a in c.animals)
            {
                Debug.Log(c.GetFormattedName(true));
                Instantiate(rowContactPrefab, listTransform).FeedContact(a, c, Select);
            }
        }
        // Runs the waiting EnableAndSort step, if any, only once the fresh rows exist.
        specialCallback?.Invoke();
    }
    private Action specialCallback;
    public void EnableAndSort(string animalName, string clientName)
    {
        gameObject.SetActive(true);
        // The callback clears itself, so only the next client load is filtered and auto-selected.
        specialCallback = ()=>
        {
            clientSortField.text = clientName;
            animalSortField.text = animalName;
            SortClients();
            specialCallback = null;
            // Destroy takes effect at frame end, so the rows removed by SortClients still count as
            // children at this point. The delayed SelectFirst counts only the filtered rows.
            Invoke("SelectFirst", 0.1f);
        };

    }
    private void SelectFirst()
    {
        // Auto-selects only when the filters leave exactly one row. Zero or several rows leave
        // nothing selected.
        if (listTransform.childCount == 1)
        {
            Select(listTransform.GetChild(0).GetComponent<RowContact>());
        }
    }

    private RowContact currentlySelected;
    /// <summary>
    /// Used as the row click callback. It un-highlights the previous row before highlighting the
    /// new one, so at most one row shows as selected.
    /// </summary>
    private void Select(RowContact contact)
    {
        currentlySelected?.SelectedFeedback(false);
        currentlySelected = contact;
        currentlySelected.SelectedFeedback(true);
        CheckValidButton();
    }
    public void CheckValidButton()
    { 
        // Only checks that price and duration are non-empty. Their contents are parsed or sent as
        // typed in CreateNewChat.
        createChatButton.interactable = currentlySelected != null && !string.IsNullOrEmpty(durationField.text) && !string.IsNullOrEmpty(priceField.text);
    }
    public void CreateNewChat()
    {
        JSONObject data = new JSONObject();

        data.AddField("animalId", currentlySelected.animal.id);
        // The dropdown's current text is looked up in veterinariesDico to get the vet id.
        data.AddField("vetId", veterinariesDico[vets.options[vets.value].text]);
        // Duration is sent as the raw field text.
        data.AddField("nbDays", durationField.text);

        float price = 0; 
        // A comma is accepted as decimal separator. On a parse failure, out leaves price at 0 and
        // 0 is sent.
        if ( float.TryParse(priceField.text.Replace(',', '.'), NumberStyles.Any, CultureInfo.InvariantCulture, out price) )
        {
            // Divided by 1.2 and rounded to cents: 12,50 gives 12.5 / 1.2 = 10.4166… → 10.42.
            price = Mathf.Round((price / 1.2f) * 100.0f) / 100.0f;
            Debug.Log(price);
        }
        data.AddField("price", price);

        GalraVoRequests.CreateTchat(data, (x) => {
            // On success the chat list is refreshed and this panel closes. Errors go to the shared
            // error display.
            FindObjectOfType<TchatsLister>().ForceUpdate();
            gameObject.SetActive(false);
        }, InterfaceManager.Instance.ShowError);
    }
}
