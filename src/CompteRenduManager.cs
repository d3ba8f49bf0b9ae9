/*
 * Drives the consultation report and prescription editor. It fills the reason, diagnosis, action
 * and medicine lists and the examination and recommendation fields, and turns them into JSON for
 * local drafts, PDF previews and the final call submission. Start builds the action-to-video map
 * for the animal's species, restores any draft files for the consultation id, and starts a loop
 * that rewrites those drafts every ten seconds until the component is destroyed.
 * CleanEscapeEverything escapes text on the way out and the parse methods unescape it on the way
 * back, so both sides must keep the same literal \r\n convention. A successful FinishCall deletes
 * the drafts and returns to the dashboard.
 */
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System;
using UnityEngine;
using DG.Tweening;
using TMPro;
using UnityEngine.UI;
using Proyecto26;
using System.Diagnostics;
using UnityEngine.Events;
using Debug = UnityEngine.Debug;

public class CompteRenduManager : MonoBehaviour
{
    /// <summary>
    /// Parent whose TakenPicture children are scanned when exam shots are built; only children with
    /// an active tick are sent.
    /// </summary>
    public Transform roaster;
    public DisplayedList motifs;
    public TMP_InputField examen;
    public DisplayedList diasgnostics;
    public TMP_InputField recommandations;

    public DisplayedList CAT;
    public DisplayedList medicine;

    public PicturesRoaster picturesRoaster;

    public TextAsset assetCR;
    public TextAsset assetOrdo;

    /// <summary>
    /// Parallel lists per species: Start pairs item i of a names list with item i of the matching
    /// videos list, so each videos list needs at least as many items as its names list.
    /// </summary>
    public List<string> namesCATChat;
    public List<string> videosCATChat;
    public List<string> namesCATChien;
    public List<string> videosCATChien;

    /// <summary>
    /// Maps an action label to its video and is built in Start. GetConsultationJSON sends only
    /// actions found here, and ParseReport drops the video part on reload.
    /// </summary>
    public Dictionary<string, string> videos;

    /// <summary>
    /// Set when the component starts; GetOrdo sends it as the scheduled time.
    /// </summary>
    public System.DateTime startDate;
    public PictureEditor editor;

    /// <summary>
    /// Last JSON objects written to disk by SaveDocuments.
    /// </summary>
    JSONObject savedReport;
    JSONObject savedPrescription;

    // Use this for initialization
    void Start()
    {
        startDate = System.DateTime.Now;
        videos = new Dictionary<string, string>();
        List<string> videosOrder = null, namesOrder = null;
        // Must be fetched before LoadDocuments, because GetPath reads the consultation id through
        // it.
        callManager = GetComponent<CallManager>();
        // IsDog picks the dog lists; any other animal gets the cat lists.
        if (callManager.consultation.animal.IsDog())
        {
            videosOrder = videosCATChien;
            namesOrder = namesCATChien;
        } else
        {
            videosOrder = videosCATChat;
            namesOrder = namesCATChat;
        }
        for (int i = 0; i < namesOrder.Count; i++)
        {
            // A name that appears twice keeps the video of its last occurrence.
            videos[namesOrder[i]] = videosOrder[i];
        }
        LoadDocuments();
        // SaveDocuments reschedules itself, so this starts a save every ten seconds; OnDestroy
        // cancels the pending call.
        Invoke("SaveDocuments", 10);
    }

    private string GetPath(bool report)
    {
        Consultation consultation = callManager.consultation;
        string rootPath = Path.Combine(new string[]
        {
            Application.persistentDataPath
        });
        // Draft names come from the consultation id alone, so a reopened consultation finds its
        // draft. For example, id 42 gives 42report.sav and 42prescription.sav in the persistent
        // data folder.
        string reportPath = consultation.id.ToString() + "report.sav";
        string prescriptionPath = consultation.id.ToString() + "prescription.sav";
        if (report)
        {
            return Path.Combine(rootPath, reportPath);
        } else
        {
            return Path.Combine(rootPath, prescriptionPath);
        }
    }

    /// <summary>
    /// Builds names such as 42-3.png for picture 3 of consultation 42, in the same folder as the
    /// drafts.
    /// </summary>
    private string GetPicturePath(int index)
    {
        Consultation consultation = callManager.consultation;
        return Path.Combine(Path.Combine(new string[]
        {
            Application.persistentDataPath
        }), consultation.id.ToString() + "-" + index.ToString() + ".png");
    }

    [ContextMenu("Save documents")]
    public void SaveDocuments()
    {
        // Pictures are left out of the draft, so the file keeps annotations and zones but no image
        // data.
        savedReport = GetConsultationJSON(false);
        savedPrescription = GetOrdonnanceJSON();

        // Medicines exist only in the saved prescription. Labels lose their CR and each LF is
        // written as a literal \r\n, which ParsePrescription reverses.
        JSONObject medsJSON = new JSONObject(JSONObject.Type.ARRAY);
        foreach (SelectedEntry entry in medicine.entries)
        {
            medsJSON.Add(entry.label.Trim().Replace("\r", "").Replace("\n", "\\r\\n"));
        }
        savedPrescription.AddField("medicines", medsJSON);
        // ToString(true) writes indented JSON, and each call overwrites the previous draft.
        File.WriteAllText(GetPath(true), savedReport.ToString(true));
        File.WriteAllText(GetPath(false), savedPrescription.ToString(true));

        // If either write throws, this line is not reached and the save loop stops.
        Invoke("SaveDocuments", 10);
    }

    private void OnDestroy()
    {
        CancelInvoke("SaveDocuments");
    }

    /// <summary>
    /// Called after a successful FinishCall so the finished consultation leaves no draft to reload;
    /// files that do not exist are skipped.
    /// </summary>
    private void DestroyDocuments()
    {
        string reportPath = GetPath(true);
        string prescriptionPath = GetPath(false);
        if (File.Exists(reportPath))
        {
            File.Delete(reportPath);
        }
        if (File.Exists(prescriptionPath))
        {
            File.Delete(prescriptionPath);
        }
        picturesRoaster.ClearPictures();
    }

    [ContextMenu("Load documents")]
    public void LoadDocuments()
    {
        // Load report
        string reportPath = GetPath(true);
        string prescriptionPath = GetPath(false);

        // Each draft is restored only if its file exists; with no drafts the editor stays empty.
        if (File.Exists(reportPath))
        {
            JSONObject reportObject = new JSONObject(File.ReadAllText(reportPath));
            ParseReport(reportObject);
        }

        if (File.Exists(prescriptionPath))
        {
            JSONObject prescriptionObject = new JSONObject(File.ReadAllText(prescriptionPath));
            ParsePrescription(prescriptionObject);
        }
    }

    private void ParseReport(JSONObject reportObject)
    {
        //Reasons
        reportObject.GetField("reportReasons", (JSONObject reportReasons) =>
        {
            // Stored text holds literal \r\n pairs. Turning them back gives CR LF, and splitting
            // on LF leaves a trailing CR on every item but the last: 'a\r\nb' gives 'a\r' and 'b'.
            // Empty items are skipped.
            foreach (string reason in JSONUtilities.GetCleanString(reportReasons).Trim().Replace("\\r", "\r").Replace("\\n", "\n").Split('\n'))
            {
                if (!string.IsNullOrEmpty(reason))
                {
                    motifs.AddEntry(reason);
                }
            }
        }, Debug.Log);

        //Examination
        reportObject.GetField("reportExamination", (JSONObject reportExamination) =>
        {
            // The examination is one text field, so it is unescaped but not split.
            examen.text = JSONUtilities.GetCleanString(reportExamination).Trim().Replace("\\r", "\r").Replace("\\n", "\n");
        }, Debug.Log);

        //Hypothesese
        reportObject.GetField("reportHypotheses", (JSONObject reportHypotheses) =>
        {
            foreach (string hypothese in JSONUtilities.GetCleanString(reportHypotheses).Trim().Replace("\\r", "\r").Replace("\\n", "\n").Split('\n'))
            {
                if (!string.IsNullOrEmpty(hypothese))
                {
                    diasgnostics.AddEntry(hypothese);
                }
            }
        }, Debug.Log);
        //Take actions
        reportObject.GetField("reportTakeActions", (JSONObject reportTakeActions) =>
        {
            foreach (string takeAction in JSONUtilities.GetCleanString(reportTakeActions).Trim().Replace("\\r", "\r").Replace("\\n", "\n").Split('\n'))
            {
                if (!string.IsNullOrEmpty(takeAction))
                {
                    // Actions are saved as label|video. Only the label goes back into the list,
                    // and the next save looks the video up again from the map.
                    CAT.AddEntry(takeAction.Split('|')[0]);
                }
            }
        }, Debug.Log);

        //Examen
        reportObject.GetField("examShots", (JSONObject examShots) =>
        {
        }, Debug.Log);
    }

    private void ParsePrescription(JSONObject prescriptionObject)
    {
        //Medicine
        prescriptionObject.GetField("medicines", (JSONObject medicines) =>
        {

            // Each array element becomes one medicine entry, unescaped the way SaveDocuments
            // escaped it.
            foreach (JSONObject medicine in medicines.list)
            {
                this.medicine.AddEntry(JSONUtilities.GetCleanString(medicine).Trim().Replace("\\r", "\r").Replace("\\n", "\n"));
            }
        }, Debug.Log);

        //Recommandations
        prescriptionObject.GetField("reportRecommandations", (JSONObject reportRecommendations) =>
        {
            recommandations.text = JSONUtilities.GetCleanString(reportRecommendations).Trim().Replace("\\r", "\r").Replace("\\n", "\n");
        }, Debug.Log);
    }

    public void PreviewOrdonnance()
    {
        Consultation consultation = callManager.consultation;
        if (consultation != null)
        {
            // GetOrdonnanceJSON builds a fresh object holding the recommendations field.
            JSONObject jsonObject = GetOrdonnanceJSON();
            // On failure the error goes to the interface's error display and no file is written.
            GalraVoRequests.RequestPreviewOrdo(consultation.id, jsonObject, (ResponseHelper response) =>
            {
                // Each preview overwrites the same prescription.pdf, then opens it through the
                // shell with the system's default handler for PDF files.
                string docPath = Application.persistentDataPath + "/prescription.pdf";
                File.WriteAllBytes(docPath, response.Data);
                Process.Start(new ProcessStartInfo(docPath) { UseShellExecute = true });
            }, InterfaceManager.Instance.ShowError);
        }
    }
    public void PreviewCR()
    {
        Consultation consultation = callManager.consultation;
        if (consultation != null)
        {
            // The report preview includes base64 PNG data for each ticked picture.
            JSONObject jsonObject = GetConsultationJSON(true);
            GalraVoRequests.RequestPreviewCR(consultation.id, jsonObject, (ResponseHelper response) =>
            {
                string docPath = Application.persistentDataPath + "/report.pdf";
                File.WriteAllBytes(docPath, response.Data);
                Process.Start(new ProcessStartInfo(docPath) { UseShellExecute = true });
            }, InterfaceManager.Instance.ShowError);
        }
    }

    CallManager callManager;
    /// <summary>
    /// Screen shown with the consultation once the finish request succeeds.
    /// </summary>
    [SerializeField]
    CustomPanel dashboard;
    public UnityEvent successCallback;
    /// <summary>
    /// Fraction of the tax-inclusive price to deduct: 0.1 means ten percent, and 0 means no
    /// discount.
    /// </summary>
    public float discountValue = 0.0f;

    public void FinishCall()
    {
        Consultation consultation = callManager.consultation;

        float initialValue = consultation.GetTTCPrice();
        // For example, a 20.00 price gives 24.00 with tax, and a 0.25 discount brings this to
        // 18.00.
        float discountFreeValue = initialValue - (initialValue * discountValue);
        // Rounded to cents and stored on the consultation before the report JSON is built.
        consultation.paymentAmount = (float)System.Math.Round(discountFreeValue * 100f) / 100.0f;

        // The discount is sent in cents as the difference, e.g. (24.00 - 21.60) * 100 = 240,
        // rounded so a float error does not lose a cent.
        int amountCents = (int)System.Math.Round((initialValue - consultation.paymentAmount) * 100f);
        JSONObject jsonObject = GetConsultationJSON(true);
        jsonObject.AddField("discount", amountCents);
        if (consultation != null)
        {
            // On success, this deletes the drafts, refreshes upcoming consultations, fires the
            // callback and shows the dashboard. On error only the error is shown, and the drafts
            // stay on disk.
            GalraVoRequests.FinishCall(consultation.id, jsonObject, (JSONObject data) =>
            {
                DestroyDocuments();
                ClinicManager.Instance.GetComponent<ConsultationsManager>().UpdateFutureConsultations();
                successCallback?.Invoke();
                InterfaceManager.Instance.ShowScreen(dashboard, consultation);
            }, InterfaceManager.Instance.ShowError);
        } else
        {
            // Without a consultation nothing is sent, but listeners are still notified.
            successCallback?.Invoke();
        }
    }

    /// <summary>
    /// Holds only the recommendations, escaped the same way as the report fields.
    /// </summary>
    private JSONObject GetOrdonnanceJSON()
    {
        JSONObject toSend = JSONObject.Create();
        toSend.SetField("reportRecommandations", CleanEscapeEverything(recommandations.text));
        return toSend;
    }

    /// <summary>
    /// Builds each field from the lists and inputs, then escapes it. With includePictures false,
    /// image data is omitted but annotations and zones are kept.
    /// </summary>
    private JSONObject GetConsultationJSON(bool includePictures = true)
    {
        JSONObject toSend = JSONObject.Create();

        string raisons = "";
        foreach (SelectedEntry entry in motifs.entries)
        {
            // Each reason ends with LF. CleanEscapeEverything trims the final one and turns the
            // others into literal \r\n.
            raisons += entry.label + "\n";
        }

        string recom = recommandations.text;

        string exam = examen.text;

        string hypothese = "";
        foreach (SelectedEntry entry in diasgnostics.entries)
        {
            hypothese += entry.label + "\n";
        }

        string CATString = "";
        foreach (SelectedEntry entry in CAT.entries)
        {
            Debug.Log(entry.label);
            // Labels are trimmed and stripped of CR so that entries reloaded by ParseReport still
            // match. Actions with no video in the map are left out of the report.
            string label = entry.label.Trim().Replace("\r", "");
            if (videos.ContainsKey(label))
            {
                CATString += label + "|" + videos[entry.label.Trim().Replace("\r", "")];
                CATString += "\n";
            }
        }

        TakenPicture[] takenPictures = roaster.GetComponentsInChildren<TakenPicture>();
        List<TakenPicture> takenScreenshots = new List<TakenPicture>();
        // Walking backwards puts the ticked pictures in the reverse of the order
        // GetComponentsInChildren returns: children A, B and C, all ticked, give C, B, A.
        for (int i = takenPictures.Length - 1; i >= 0; i--)
        {
            if (takenPictures[i].tick.activeSelf)
            {
                takenScreenshots.Add(takenPictures[i]);
            }
        }
        ExamShot[] finalPictures = new ExamShot[takenScreenshots.Count];
        for (int i = 0; i < takenScreenshots.Count; i++)
        {
            finalPictures[i] = new ExamShot();
            if (includePictures)
            {
                // The texture must be a Texture2D; its PNG bytes are base64-encoded into the data
                // field.
                string base64Texture = Convert.ToBase64String((takenScreenshots[i].rawImage.texture as Texture2D).EncodeToPNG());
                finalPictures[i].data = base64Texture;
            } 
            finalPictures[i].annotation = takenScreenshots[i].annotation;
            // G with the invariant culture keeps a dot as the decimal separator on any locale, so
            // 0.25 stays 0.25 rather than 0,25.
            finalPictures[i].zoneX1 = takenScreenshots[i].zones[0].ToString("G", CultureInfo.InvariantCulture);
            finalPictures[i].zoneY1 = takenScreenshots[i].zones[1].ToString("G", CultureInfo.InvariantCulture);
            finalPictures[i].zoneX2 = takenScreenshots[i].zones[2].ToString("G", CultureInfo.InvariantCulture);
            finalPictures[i].zoneY2 = takenScreenshots[i].zones[3].ToString("G", CultureInfo.InvariantCulture);

            Debug.Log(finalPictures[i].zoneX1);
            Debug.Log(finalPictures[i].zoneY1);
            Debug.Log(finalPictures[i].zoneX2);
            Debug.Log(finalPictures[i].zoneY2);
        }

        toSend.SetField("reportReasons", CleanEscapeEverything(raisons));
        toSend.SetField("reportRecommandations", CleanEscapeEverything(recom));
        toSend.SetField("reportExamination", CleanEscapeEverything(exam));
        toSend.SetField("reportHypotheses", CleanEscapeEverything(hypothese));
        toSend.SetField("reportTakeActions", CleanEscapeEverything(CATString));

        JSONObject jsonObject = new JSONObject(JSONObject.Type.ARRAY);
        foreach (ExamShot picture in finalPictures)
        {
            JSONObject wrapper = new JSONObject();
            wrapper.AddField("data", picture.data);
            wrapper.AddField("annotation", CleanEscapeEverything(picture.annotation));
            wrapper.AddField("zoneX1", picture.zoneX1);
            wrapper.AddField("zoneY1", picture.zoneY1);
            wrapper.AddField("zoneX2", picture.zoneX2);
            wrapper.AddField("zoneY2", picture.zoneY2);
            jsonObject.Add(wrapper);
        }

        toSend.SetField("examShots", jsonObject);
        // The replacements apply only to the logged text; the returned object is unchanged.
        UnityEngine.Debug.Log(toSend.ToString(true).Replace("\"{", "{").Replace("}\"", "}"));

        return toSend;
    }

    /// <summary>
    /// Prepares text for embedding in JSON. It trims, drops control characters 0x00 to 0x09 and
    /// 0x0B, and doubles backslashes before any escape is added, so new escapes are not doubled. It
    /// then removes CR, writes LF as a literal \r\n and escapes double quotes. For example, say
    /// "hi" LF ok becomes say \"hi\"\r\nok.
    /// </summary>
    private string CleanEscapeEverything(string baseString)
    {
        return baseString.Trim().Replace(string.Format("{0}", (char)0), "").Replace(string.Format("{0}", (char)0x01), "").Replace(string.Format("{0}", (char)0x02), "").Replace(string.Format("{0}", (char)0x03), "").Replace(string.Format("{0}", (char)0x04), "").Replace(string.Format("{0}", (char)0x05), "").Replace(string.Format("{0}", (char)0x06), "").Replace(string.Format("{0}", (char)0x07), "").Replace(string.Format("{0}", (char)0x08), "").Replace(string.Format("{0}", (char)0x09), "").Replace(string.Format("{0}", (char)0x0B), "").Replace(@"\", @"\\").Replace("\r", "").Replace("\t", "").Replace("\n", "\\r\\n").Replace("\"", "\\\"");
    }

    /// <summary>
    /// Debug action: fills the data.consultation object of the assetCR template with the start time
    /// and recommendations, posts it with RestClient and opens the returned PDF. Failures are only
    /// logged.
    /// </summary>
    [ContextMenu("GetOrdo")]
    public void GetOrdo()
    {
        JSONObject jsonObject = JSONObject.Create(assetCR.text);
        string raisons = "";
        foreach (SelectedEntry entry in motifs.entries)
        {
            raisons += entry.label;
        }
        string recom = recommandations.text;
        Debug.Log(startDate.ToString("yyyy'-'MM'-'dd'T'HH':'mm':'ss"));
        // The start time is local, has no zone offset, and goes under the key scheduldedAt.
        jsonObject["data"]["consultation"].SetField("scheduldedAt", startDate.ToString("yyyy'-'MM'-'dd'T'HH':'mm':'ss"));
        // Recommendations here are escaped only for CR and LF, not through CleanEscapeEverything.
        jsonObject["data"]["consultation"].SetField("reportRecommandations", recom.Trim().Replace("\r", "").Replace("\n", "\\r\\n"));
        Debug.Log(jsonObject.ToString(true));
        RequestHelper options = new RequestHelper();

        options.Uri = $"https://galravo-demo.example/galravo/api/demo/prescription";

        options.BodyString = jsonObject.ToString(false);
        RestClient.Post(options).Then(response => {
            // Success
            string docPath = Application.persistentDataPath + "/prescription.pdf";
            File.WriteAllBytes(docPath, response.Data);
            Process.Start(docPath);
        }).Catch(err =>
        {
            Debug.Log(err.Message);
        });
    }
}
