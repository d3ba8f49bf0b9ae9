/*
 * Shows and edits a clinic's consultation prices and labels. modulesDictionary, set in the
 * inspector, maps tariff keys from ClinicManager.GetTarifs to TarifModule widgets, and SetTarifs
 * copies stored prices and custom labels into them. UpdateTarifs and EditLabel each build a
 * request, wait for password confirmation and send it. They then reload clinic data and refresh
 * both this view and CheckTarifs.
 */
using System.Collections.Generic;
using System.Globalization;
using TMPro;
using UnityEngine;
using Sirenix.OdinInspector;
using UnityEngine.UI;

public class EditTarifs : SerializedMonoBehaviour{

    /// <summary>
    /// Keys must match those returned by GetTarifs; stored tariffs with no matching module are
    /// skipped.
    /// </summary>
    public Dictionary<string, TarifModule> modulesDictionary;

    [SerializeField] private EditLabelPopUp editLabelPopUp;

    public ConfirmPassword passwordConfirm;
    
    void Start () 
    {
        SetTarifs();
    }

    public void SetTarifs()
    {
        foreach (var e in ClinicManager.Instance.GetTarifs())
        {
            if (modulesDictionary.ContainsKey(e.Key))
            {
                modulesDictionary[e.Key].SetTarif(e.Value);
                // A custom label replaces the module's label only when non-empty. Otherwise the
                // module keeps its current label.
                var label = ClinicManager.Instance.GetCustomLabel(modulesDictionary[e.Key].consultType);

                if (!string.IsNullOrEmpty(label))
                {
                    modulesDictionary[e.Key].SetLabel(label);
                }
            }
                
        }
    }

    
    public void UpdateTarifs()
    {
        JSONObject request = JSONObject.Create();
        foreach (var tarif in modulesDictionary)
        {
            string corresId = "";
            // Maps each module's consultation type to the request field name for its price.
            switch (tarif.Value.consultType)
            {
                case ConsultationType.TYPE.CONSLT:
                    corresId = "priceConsultation";
                    break;
                case ConsultationType.TYPE.POSTOP:
                    corresId = "pricePostoperative";
                    break;
                case ConsultationType.TYPE.PREVNT:
                    corresId = "pricePrevention";
                    break;
                case ConsultationType.TYPE.URGNCY:
                    corresId = "priceUrgency";
                    break;
                case ConsultationType.TYPE.TCHAT:
                    corresId = "priceTchat";
                    break;
            }

            // Empty fields are left out, so only the prices typed in are sent.
            if (!string.IsNullOrEmpty(tarif.Value.inputfield.text))
            {

                float priceNoTax = 0;
                // Commas become dots before invariant parsing, so "12,5" and "12.5" both read as
                // 12.5. A single unparsable field shows a modal and aborts the whole update before
                // anything is sent.
                if( !float.TryParse(tarif.Value.inputfield.text.Replace(',', '.'),
                        NumberStyles.Any, 
                        CultureInfo.InvariantCulture, out priceNoTax) )
                {  
                    InterfaceManager.Instance.RequestModal("Valeur non valide", null, null, "Annuler", "Valider"); return;
                }

                // Divided by 1.2 and rounded to cents: 45 gives 37.5, sent as "37.5", and 10 gives
                // 8.333… → "8.33".
                priceNoTax = Mathf.Round((priceNoTax / 1.2f) * 100.0f) / 100.0f;
                request.AddField(corresId, priceNoTax.ToString("G", CultureInfo.InvariantCulture));
                // Email and timezone from the stored clinic data are added alongside each price
                // that is added.
                request.AddField("email", ClinicManager.Instance.GetUserField("email"));
                request.AddField("timezone", ClinicManager.Instance.GetClinicField("timezone"));
            }
        }
        
        
        // Nothing is sent until the password is confirmed, and it is added to the same request.
        passwordConfirm.RequestConfirmation((y =>
        {
            request.AddField("password", y);
            GalraVoRequests.EditTarif(ClinicManager.Instance.GetClinicUserId(), request, (x) =>
            {
                // After saving, clinic data is reloaded so the modules show the stored values
                // again.
                ClinicManager.Instance.LoadClinicData(ClinicManager.Instance.GetClinicUserId(),
                    ()=>
                    {
                        FindObjectOfType<EditTarifs>().SetTarifs();
                        FindObjectOfType<CheckTarifs>().Check();
                    },
                    InterfaceManager.Instance.ShowError);
            }, InterfaceManager.Instance.ShowError);
        }));
    }
    
    public void EditLabel(ConsultationType.TYPE type)
    {
        // The pop-up returns the new label, and only then is the request built and the password
        // asked for.
        editLabelPopUp.RequestEditLabel(type, newLabel =>
        {
            var request = new JSONObject();
            string corresId = "";
            switch (type)
            {
                case ConsultationType.TYPE.CONSLT:
                    corresId = "labelConsultation";
                    break;
                case ConsultationType.TYPE.POSTOP:
                    corresId = "labelPostoperative";
                    break;
                case ConsultationType.TYPE.PREVNT:
                    corresId = "labelPrevention";
                    break;
                case ConsultationType.TYPE.URGNCY:
                    corresId = "labelUrgency";
                    break;
            }

            request.AddField("email", ClinicManager.Instance.GetUserField("email"));
            request.AddField("timezone", ClinicManager.Instance.GetClinicField("timezone"));
            request.SetField(corresId, newLabel);

            passwordConfirm.RequestConfirmation(y =>
            {
                    request.AddField("password", y);
                    // Labels go through the clinic edit route, while prices use EditTarif.
                    GalraVoRequests.EditClinic(ClinicManager.Instance.GetClinicUserId(), request, () =>
                    {
                        ClinicManager.Instance.LoadClinicData(ClinicManager.Instance.GetClinicUserId(), () =>
                        {
                            SetTarifs();
                            FindObjectOfType<CheckTarifs>().Check();
                        }, InterfaceManager.Instance.ShowError);
                        
                    }, InterfaceManager.Instance.ShowError);
            });
        });
    }

}
