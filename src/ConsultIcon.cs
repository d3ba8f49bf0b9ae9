/*
 * Acts as one selectable consultation-type tile: it shows a price and a label, and reports clicks
 * to its CreateConsultation lister.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ConsultIcon : MonoBehaviour
{

    [SerializeField] TMP_Text consultTypeText;

    public ConsultationType.TYPE consultType;

    public GameObject selectObject;
    public Image displayer;
    public TMP_Text tarifText;

    CreateConsultation lister;

    public void Init(CreateConsultation _lister, string priceString)
    {
        this.lister = _lister;
        tarifText.text = priceString;

        // A clinic's custom label takes priority. An empty one falls back to the default label for
        // the type.
        string label = ClinicManager.Instance.GetCustomLabel(consultType);
        if (string.IsNullOrEmpty(label))
            label = ConsultationType.GetLabelFromType(consultType);
        consultTypeText.text = label;
    }

    public void OnSelected()
    {
        lister.SelectConsultType(this);
    }

    /// <summary>
    /// Selected tiles are fully opaque and show their selection marker. Others are drawn at half
    /// alpha.
    /// </summary>
    public void SelectedFeedback(bool selected)
    {
        Color color = displayer.color;
        color.a = selected ? 1 : 0.5f;
        displayer.color = color;
        selectObject.SetActive(selected);
    }

}
