/*
 * Runs the clinic or owner app from the command line. Main reads which app to run, points requests
 * at the API given in the environment, and calls Run. Run loads the matching scene, builds by hand
 * the canvas, manager, panels, error panel and pop-up that the saved scene would hold, then steps
 * frames until a real panel or a modal shows. When credentials are given, SignIn chains the app's
 * login request to the clinic or owner data load through callbacks and waits on two shared flags;
 * on success the scene is run a second time. The exit code is 0, or 1 when sign-in fails, or 2 on
 * bad usage.
 */
using System;
using System.Linq;
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace GalraVoExample
{
    /// <summary>
    /// Plays the Unity player's part for one scene: loads it, builds the root objects the scene
    /// holds, and runs frames. No app logic lives here.
    /// </summary>
    public static class Host
    {
        /// <summary>Points the app at the API from GALRAVO_API_URL.</summary>
        public static void Configure()
        {
            string url = Environment.GetEnvironmentVariable("GALRAVO_API_URL");
            if (!string.IsNullOrEmpty(url))
                RequestsManager.domainURL = url.TrimEnd('/');
        }

        /// <summary>Loads scene "PC" (clinic) or "Mobile" (owner) and builds its root objects.</summary>
        public static InterfaceManager LoadScene(bool owner)
        {
            SceneManager.LoadScene(owner ? "Mobile" : "PC");

            // The three panels are built before the canvas and are not parented to it; the manager
            // only receives them as references.
            CustomPanel loadingPanel = PanelPrefab("LoadingPanel");
            CustomPanel firstPanel = PanelPrefab("FirstPanel");
            CustomPanel mainPanel = PanelPrefab("MainPanel");

            // The canvas holds the manager; its components are added inactive, then woken together
            // as a loaded scene is.
            var canvas = new GameObject("Canvas");
            // Components added to an inactive GameObject get no Awake or OnEnable until it is
            // activated. Every field of the manager and error handler must therefore be set before
            // the canvas is switched on at the end of this method, or they would start with null
            // references.
            canvas.SetActive(false);
            canvas.AddComponent<RectTransform>();
            canvas.AddComponent<GraphicRaycaster>();
            ErrorHandler errorHandler = canvas.AddComponent<ErrorHandler>();
            InterfaceManager manager = canvas.AddComponent<InterfaceManager>();
            manager.isOwner = owner;
            manager.loadingPanel = loadingPanel;
            manager.firstPanel = firstPanel;
            manager.truePanel = mainPanel;

            // CurrentPanel and PanelName look only at children of this transform to decide which
            // panel is on screen.
            var panels = new GameObject("Panels");
            panels.AddComponent<RectTransform>();
            panels.transform.SetParent(canvas.transform, false);
            manager.panelsTransform = panels.transform;

            // The error panel, the pop-up and the loading modal each set their own activeSelf to
            // false, so they stay hidden when the canvas is activated.
            errorHandler.errorPanel = BuildErrorPanel(canvas.transform);
            manager.genericPopUp = BuildPopUp(canvas.transform);

            manager.loadingModal = new GameObject("LoadingModal");
            manager.loadingModal.AddComponent<Image>();
            manager.loadingModal.transform.SetParent(canvas.transform, false);
            manager.loadingModal.SetActive(false);

            canvas.SetActive(true);
            return manager;
        }

        static CustomPanel PanelPrefab(string name)
        {
            // The object from Prefab.Create gets a RectTransform, an Image and, last, the
            // CustomPanel that is returned.
            GameObject go = Prefab.Create(name);
            go.AddComponent<RectTransform>();
            go.AddComponent<Image>();
            return go.AddComponent<CustomPanel>();
        }

        static TMP_Text Text(string name, Transform parent)
        {
            var go = new GameObject(name);
            // Passing false keeps the child's local position, rotation and scale rather than its
            // world placement under the new parent.
            go.transform.SetParent(parent, false);
            return go.AddComponent<TextMeshProUGUI>();
        }

        static ErrorPanel BuildErrorPanel(Transform canvas)
        {
            var go = new GameObject("ErrorPanel");
            go.transform.SetParent(canvas, false);
            go.SetActive(false);
            ErrorPanel panel = go.AddComponent<ErrorPanel>();
            panel.errorCodeTextObject = Text("Code", go.transform);
            panel.errorTitlesTextObjects = new[] { Text("Title", go.transform) };
            panel.errorMessageTextObject = Text("Detail", go.transform);
            // Resources.Load gives null when no "errors" TextAsset exists. The reflection call
            // that follows needs a non-public instance method named ParseCSVFile with no
            // parameters on ErrorPanel; otherwise GetMethod returns null and Invoke throws.
            panel.errorsCSVfile = Resources.Load<TextAsset>("errors");
            // What the editor's "Parse csv" context menu did before the scene was saved.
            typeof(ErrorPanel).GetMethod("ParseCSVFile", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(panel, null);
            return panel;
        }

        static GenericPopUp BuildPopUp(Transform canvas)
        {
            var go = new GameObject("GenericPopUp");
            go.transform.SetParent(canvas, false);
            go.SetActive(false);
            GenericPopUp popUp = go.AddComponent<GenericPopUp>();
            popUp.titleTextObject = Text("Title", go.transform);
            // Clicks call the pop-up's ValidModal and CloseModal. The two fields hold the buttons'
            // label texts, not the buttons themselves.
            popUp.validButtonTextObject = ButtonText("ValidButton", go.transform, popUp.ValidModal);
            popUp.cancelButtonTextObject = ButtonText("CancelButton", go.transform, popUp.CloseModal);
            return popUp;
        }

        static TMP_Text ButtonText(string name, Transform parent, UnityEngine.Events.UnityAction onClick)
        {
            var go = new GameObject(name);
            go.transform.SetParent(parent, false);
            go.AddComponent<Image>();
            // The listener is bound once here. The TMP_Text returned belongs to a child named
            // "Text" under the button object.
            go.AddComponent<Button>().onClick.AddListener(onClick);
            return Text("Text", go.transform);
        }

        /// <summary>The panel on screen: the last one under the panels container.</summary>
        public static CustomPanel CurrentPanel(InterfaceManager manager) =>
            manager.panelsTransform.GetComponentsInChildren<CustomPanel>().LastOrDefault();

        /// <summary>The panel's prefab name, without Unity's "(Clone)".</summary>
        public static string PanelName(CustomPanel panel) => panel == null ? "none" : panel.name.Replace("(Clone)", "");

        /// <summary>
        /// The user signing in: the app's own login calls, then the session is loaded and saved as
        /// after the first panel's form.
        /// </summary>
        static bool SignIn(bool owner, string email, string password)
        {
            JSONObject data = JSONObject.Create();
            data.AddField("email", email);
            data.AddField("password", password);
            // done is set by every callback, success or failure, while ok is set only when the
            // data load succeeds. A login error, a data-load error, or a wait that ends before any
            // callback therefore all return false.
            bool done = false, ok = false;
            Action<JSONObject> loggedIn = login =>
            {
                // The id comes from data.id in the login response. The outcome is decided by the
                // owner or clinic data load's callbacks, not by the login's.
                int id = int.Parse(login["data"]["id"].ToString());
                if (owner)
                    OwnerManager.Instance.LoadOwnerData(id, () => done = ok = true, e => done = true);
                else
                    ClinicManager.Instance.LoadClinicData(id, () => done = ok = true, e => done = true);
            };
            if (owner)
                OwnerRequests.Connexion(data, loggedIn, e => done = true);
            else
                GalraVoRequests.Connexion(data, loggedIn, e => done = true);
            // Frames run until done is set or the limit of 30 passed to RunUntil is reached; ok is
            // read only after that.
            Player.RunUntil(() => done, 30f);
            return ok;
        }

        static InterfaceManager Run(bool owner)
        {
            // Each call loads the scene again and builds a new set of root objects and a new
            // manager.
            InterfaceManager manager = LoadScene(owner);
            // The wait ends at the first of two events: the last active panel under the container
            // becomes something other than LoadingPanel, such as "FirstPanel" or "MainPanel", or
            // the generic pop-up is shown.
            Player.RunUntil(() =>
            {
                string name = PanelName(CurrentPanel(manager));
                return (name != "LoadingPanel" && name != "none") || manager.genericPopUp.gameObject.activeSelf;
            }, 30f);
            // The lines printed below describe the state after one more second of frames, not the
            // moment the wait ended.
            Player.RunSeconds(1f);
            // When a modal is up, both lines are printed: the pop-up title first, then the panel
            // name, which may still be "LoadingPanel" or "none".
            if (manager.genericPopUp.gameObject.activeSelf)
                Console.WriteLine("Modal on screen: " + manager.genericPopUp.titleTextObject.text);
            Console.WriteLine("Panel on screen: " + PanelName(CurrentPanel(manager)));
            return manager;
        }

        /// <summary>Usage: Example clinic|owner [email password]</summary>
        public static int Main(string[] args)
        {
            // With no argument the clinic app runs; anything other than "clinic" or "owner" exits
            // with 2.
            string app = args.Length > 0 ? args[0] : "clinic";
            if (app != "clinic" && app != "owner")
            {
                Console.Error.WriteLine("usage: Example clinic|owner [email password]");
                return 2;
            }
            bool owner = app == "owner";
            // Configure runs before the first scene load, so the API base URL is set before the
            // scene starts.
            Configure();
            Run(owner);
            // Sign-in needs both an email and a password. With fewer than three arguments the
            // program stops after the first run with 0, and any arguments past the third are
            // ignored.
            if (args.Length < 3)
                return 0;
            if (!SignIn(owner, args[1], args[2]))
            {
                Console.WriteLine("Sign-in failed");
                return 1;
            }
            // The app starts again with the saved session.
            Console.WriteLine("Signed in; restarting");
            // The first manager is abandoned, and this second run ends with 0 whatever panel it
            // reaches.
            Run(owner);
            return 0;
        }
    }
}
