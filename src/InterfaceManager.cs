/*
 * Coordinates the scene's UI: it picks the first screen at startup, swaps panels with a fade, and
 * forwards modals and errors to helper components. Start shows the loading panel. Proceed then
 * checks the published version unless isOwner is set, and AllClear uses the id saved in
 * PlayerPrefs to reload owner or clinic data before choosing truePanel or firstPanel. ShowScreen
 * instantiates each panel from its prefab, places it behind the current one, and destroys the old
 * panel when its fade ends.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using GalraVo.Upload;
using UnityEngine;
using UnityEngine.UI;

public class InterfaceManager : MonoBehaviour
{
    private static InterfaceManager _instance;
    private RectTransform parentTransform;

    public CustomPanel firstPanel, loadingPanel, truePanel, addVetPanel;
    GraphicRaycaster raycaster;
    public FadingObject headerGO;
    public FadingObject returnGO;
    
    
    public Transform panelsTransform;
    private CustomPanel currentPanel;

    public GameObject loadingModal;
    public GenericPopUp genericPopUp;

    public bool isOwner;

    public static InterfaceManager Instance => _instance;

    private void Awake()
    {
        // A second instance destroys itself, so Instance keeps pointing at the first one.
        if (_instance != null)
        {
            Destroy(gameObject);
            return;
        }

        // Parsing elsewhere relies on this for the current thread, for example float.Parse in
        // OwnerManager.GetPriceAsFloat and TchatMetadata, so "12.5" reads the same whatever the
        // device locale.
        System.Globalization.CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
        _instance = this;
        parentTransform = GetComponent<RectTransform>();
        raycaster = GetComponent<GraphicRaycaster>();
        errorHandler = GetComponent<ErrorHandler>();
    }


    public void RequestModal(string title, Action validAction = null, Action cancelAction = null,
        string cancelButton = "Annuler", string validButton = "Valider")
    {
        genericPopUp.DisplayModal(title, validAction, cancelAction, cancelButton, validButton);
    }

    private void Proceed()
    {
        if (isOwner)
        {
            AllClear();
            return;
        }
        
        // Any version other than an exact trimmed match offers the download; a failed version
        // request skips the check and continues.
        GalraVoRequests.GetVersionOSX((version) =>
        {
            if (version.Trim() == Application.version)
            {
                AllClear();
            }
            else
            {
                Instance.RequestModal("Une mise à jour est disponible", () =>
                {
                    Application.OpenURL("https://updates.example/maj/");
                    Application.Quit();
                }, AllClear, "Ignorer", "Télécharger");
            }
        }, (err) =>
        {
            AllClear();
        });
    }

    private void AllClear()
    {
        if (isOwner && PlayerPrefs.HasKey("ownerId"))
        {
            OwnerManager.Instance.LoadOwnerData(PlayerPrefs.GetInt("ownerId"), () =>
            {
                ShowScreen(truePanel, null);
            }, (err) =>
            {
                ShowScreen(firstPanel, null);
            });
        } else if (!isOwner && PlayerPrefs.HasKey("clinicId"))
        {
            ClinicManager.Instance.LoadClinicData(PlayerPrefs.GetInt("clinicId"), () =>
            {
                // A clinic with no vets sends payload true to the main panel; otherwise no payload
                // is passed.
                if (ClinicManager.Instance.GetVets().Count == 0)
                {
                    Instance.ShowScreen(truePanel, true);
                }
                else
                {
                    Instance.ShowScreen(truePanel, null);
                }
            }, (err) =>
            {
                ShowScreen(firstPanel, null);
            });
        }
        else
        {
            ShowScreen(firstPanel, null);
        }
    }

    IEnumerator Start()
    {
        // With no current panel this takes the direct branch, so the panel appears without a fade.
        ShowScreen(loadingPanel, null, false, 0f);
        
        // Waiting one frame lets the loading panel render before any request starts.
        yield return new WaitForEndOfFrame();

        Proceed();
    }

    IEnumerator AskIOSPermissions()
    {
        if (!Application.HasUserAuthorization(UserAuthorization.WebCam))
        {
            yield return Application.RequestUserAuthorization(UserAuthorization.WebCam);
        }

        Proceed();
    }

    public void SeekReturn()
    {
        // currentPanel changes only when a fade ends, so during a transition this reads the
        // outgoing panel's return target.
        ShowScreen(currentPanel.returnPanel.GetComponent<CustomPanel>(), true);
    }
    
    public void ShowScreen(CustomPanel prefab, object payload = null, bool isReturn = false, float durationTime = .5f)
    {
        // Compares prefabs, not instances, so requesting the screen already shown does nothing,
        // while a different prefab always creates a fresh instance.
        if (currentPrefab == prefab)
            return;
        
        currentPrefab = prefab;
        CustomPanel panel = Instantiate(prefab, panelsTransform);

        if (payload != null)
        {
            // The payload reaches the panel only if the panel has an IPayloadReceiver component,
            // and it arrives before any fade starts.
            panel.GetComponent<IPayloadReceiver>()?.ReceivedPayload(payload);
        } 
        
        if (currentPanel != null)
        {
            // Clicks are blocked until the old panel finishes fading and the new one becomes
            // current.
            raycaster.enabled = false;
            
            // As first sibling the new panel is drawn beneath the fading one and shows through as
            // that panel fades out.
            panel.transform.SetAsFirstSibling();
            
            currentPanel.FadeToZero(durationTime, () =>
            {
                Destroy(currentPanel.gameObject);
                currentPanel = panel;
                raycaster.enabled = true;
            });
            
            // Header and return indicators change only on transitions, so the first panel shown
            // leaves them untouched.
            headerGO?.Activate(panel.hasHeader);
            returnGO?.Activate(panel.returnPanel != null);
        }
        else
        {
            currentPanel = panel;
        }
    }

    private ErrorHandler errorHandler;
    private CustomPanel currentPrefab;

    public void ShowCustomError(string title, string errorCode, string detail)
    {
        errorHandler.DisplayCustomError(title, errorCode, detail);
    }

    public void ShowError(RequestError err)
    {
        errorHandler.DisplayError(err);
    }

    public void ShowLoadingScreen(bool active)
    {
        loadingModal?.SetActive(active);
    }

    public PrivacyPolicy privacyPolicyPrefab;

    public GameObject updateRequired;

    public Color blueColorGalraVo;
}
