/*
 * Builds screens and widgets from bare GameObjects, the way a scene holds them, and checks their
 * behaviour as simulated time passes. It covers panel transitions, fading, dashboard tabs,
 * expandable lists, tab order, slides, pop-ups, password fields, the clock and small helpers. Add
 * creates a named object with one component under an optional parent, and Set writes a private
 * field by reflection as the inspector would. Time moves only through Player.Frame, RunFrames and
 * RunSeconds, so each assertion reads the state after a known step.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using GalraVoExample;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

/// <summary>Screens and widgets, built as a scene holds them.</summary>
public class SharedWidgetTests : AppTest
{
    internal static T Add<T>(string name, Component parent = null) where T : Component
    {
        var go = new GameObject(name);
        // With no parent given, the object stays at the scene root.
        if (parent != null) go.transform.SetParent(parent.transform);
        return go.AddComponent<T>();
    }

    /// <summary>What the inspector does for a private serialized field.</summary>
    internal static void Set(object target, string field, object value) =>
        target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(target, value);

    /// <summary>
    /// Puts the Image on a child and the FadingObject on its parent, both with the same name; the
    /// tests read that image as graphics[0].
    /// </summary>
    static FadingObject Fading(string name, Component parent)
    {
        Image icon = Add<Image>(name, Add<RectTransform>(name, parent));
        return icon.transform.parent.gameObject.AddComponent<FadingObject>();
    }

    [Fact]
    public void CustomButtonFadesTheShownPanelOutThenReturns()
    {
        Start(owner: false);
        manager.headerGO = Fading("Header", manager);
        manager.returnGO = Fading("Return", manager);
        Player.RunFrames(2);
        // The first panel has no header, so the header starts hidden.
        Assert.False(manager.headerGO.graphics[0].gameObject.activeSelf);
        CustomPanel first = Host.CurrentPanel(manager);
        CustomPanel second = Prefab.Build("SecondPanel", g => { g.AddComponent<Image>(); }).AddComponent<CustomPanel>();
        second.hasHeader = true;
        // Returning from the second panel leads back to the first.
        second.returnPanel = manager.firstPanel.gameObject;
        var button = Add<CustomButton>("Open", manager);
        button.gameObject.AddComponent<Image>();
        button.panelPrefab = second;

        // Click returns true when the click reached the button.
        Assert.True(ExecuteEvents.Click(button));
        Player.RunFrames(10);
        // The new panel sits under the old one, which fades out while the pointer is blocked.
        Assert.Equal(new[] { "SecondPanel(Clone)", "FirstPanel(Clone)" }, manager.panelsTransform.Cast<Transform>().Select(t => t.name));
        // An alpha strictly between 0 and 1 shows the old panel is mid-fade.
        Assert.InRange(first.GetComponent<Image>().color.a, 0.01f, 0.99f);
        // The same button refuses clicks while the fade blocks the pointer.
        Assert.False(ExecuteEvents.Click(button));
        Player.RunSeconds(0.5f);
        Assert.Equal("SecondPanel", Panel());
        Assert.Equal(1, manager.panelsTransform.childCount);
        // After the transition the header is opaque and the return control shows.
        Assert.Equal(1f, manager.headerGO.graphics[0].color.a);
        Assert.True(manager.returnGO.graphics[0].gameObject.activeSelf);

        // The panel already shown is not shown again.
        Assert.True(ExecuteEvents.Click(button));
        Player.RunSeconds(1f);
        // The panel count stays at one, so no duplicate panel was created.
        Assert.Equal(1, manager.panelsTransform.childCount);

        manager.SeekReturn();
        Player.RunSeconds(1f);
        // SeekReturn goes back to the first panel, and its header is hidden again.
        Assert.Equal("FirstPanel", Panel());
        Assert.False(manager.headerGO.graphics[0].gameObject.activeSelf);
    }

    [Fact]
    public void FadingObjectShownAgainWhileFadingOutStaysShown()
    {
        FadingObject window = Fading("Window", Add<RectTransform>("Canvas"));
        // With a duration of 0.3, one second is enough to finish any fade.
        window.duration = 0.3f;
        window.Activate(true);
        Player.RunSeconds(1f);
        // Hidden then shown again at once, the window ends shown and opaque.
        window.Activate(false);
        // One frame into the fade-out, the window is shown again.
        Player.Frame();
        window.Activate(true);
        Player.RunSeconds(1f);
        Assert.True(window.graphics[0].gameObject.activeSelf);
        Assert.Equal(1f, window.graphics[0].color.a);
    }

    [Fact]
    public void DashboardMenuShowsTheContentAtTheClickedButtonsIndex()
    {
        var menu = Add<DashboardMenu>("Menu");
        menu.dashboardContent = new GameObject("Content").transform;
        var buttons = new List<Button>();
        for (int i = 0; i < 3; i++)
        {
            Button b = Add<Button>("Tab" + i, menu);
            var tab = b.gameObject.AddComponent<DashboardButton>();
            tab.isSelectedObject = new GameObject("Selected");
            tab.isSelectedObject.transform.SetParent(b.transform);
            b.onClick.AddListener(tab.Callback);
            buttons.Add(b);
            new GameObject("Page" + i).transform.SetParent(menu.dashboardContent);
            // Only the first page starts active.
            menu.dashboardContent.GetChild(i).gameObject.SetActive(i == 0);
        }
        Player.Frame();
        // After one frame the first tab is not interactable, which marks it as the selected tab.
        Assert.False(buttons[0].interactable);

        Assert.True(buttons[2].Click());
        // The clicked tab becomes the only one that is not interactable.
        Assert.Equal(new[] { true, true, false }, buttons.Select(b => b.interactable));
        Assert.False(buttons[0].transform.GetChild(0).gameObject.activeSelf);
        Assert.True(buttons[2].transform.GetChild(0).gameObject.activeSelf);
        // The page at the clicked index is the only one shown.
        Assert.Equal(new[] { false, false, true }, menu.dashboardContent.Cast<Transform>().Select(t => t.gameObject.activeSelf));
    }

    [Fact]
    public void DisplayedListOpensTogglesAndStaysOpenAroundItsEntries()
    {
        var list = Add<DisplayedList>("List");
        list.expandedList = new GameObject("Entries");
        list.expandedList.transform.SetParent(list.transform);
        list.expansionStatusIndicator = Add<TextMeshProUGUI>("Indicator", list);
        list.templatePrefab = Prefab.Build("Entry", g =>
        {
            g.AddComponent<SelectedEntry>();
            new GameObject("Remove").transform.SetParent(g.transform);
            Add<TextMeshProUGUI>("Label", g.transform);
        });
        var removed = new List<string>();
        // The list reports each removed label through this callback.
        list.removedEntry = removed.Add;
        // Joins the indicator with the expanded state, for example "-True" for an open list.
        string State() => list.expansionStatusIndicator.text + list.expandedList.activeSelf;

        Player.Frame();
        // The list starts open, with "-" as its indicator.
        Assert.Equal("-True", State());
        list.ToggleList();
        Player.Frame();
        Assert.Equal("+False", State());

        list.AddEntry("Otite");
        Player.Frame();
        // Adding an entry reopens the list.
        Assert.Equal("-True", State());
        Assert.Equal("Otite", list.expandedList.GetComponentInChildren<TMP_Text>().text);
        list.entries[0].RemoveEntry();
        Player.RunFrames(3);
        Assert.Equal("-True", State());
        Assert.Equal(new[] { "Otite" }, removed);
        // Removal reports the label, empties the list, and leaves it open.
        Assert.Equal(0, list.expandedList.transform.childCount);
    }

    /// <summary>
    /// Tab goes to the first link set on the selected field, in the order down, right, up, left,
    /// and stays on start when none is set. The last case selects right when nothing was selected.
    /// </summary>
    [Theory]
    [InlineData("down right up left", false, "down")]
    [InlineData("right up left", false, "right")]
    [InlineData("up left", false, "up")]
    [InlineData("left", false, "left")]
    [InlineData("", false, "start")]
    [InlineData("right", true, "right")]
    public void TabFollowsDownThenRightThenUpThenLeft(string links, bool nothingSelected, string expected)
    {
        Add<EventSystem>("EventSystem");
        Add<TabNavigation>("Navigation").findFirstSelectable = nothingSelected;
        var s = new[] { "start", "down", "right", "up", "left" }.ToDictionary(n => n, n => (Selectable)Add<TMP_InputField>(n));
        // Tests membership with Contains on the links string.
        Selectable Link(string n) => links.Contains(n) ? s[n] : null;
        s["start"].navigation = new Navigation
        {
            mode = Navigation.Mode.Explicit, selectOnDown = Link("down"), selectOnRight = Link("right"), selectOnUp = Link("up"), selectOnLeft = Link("left")
        };
        // In the nothing-selected case, no field gets focus before Tab.
        if (!nothingSelected) s["start"].Select();

        Input.PressKey(KeyCode.Tab);
        Player.Frame();
        Assert.Equal(expected, EventSystem.current.currentSelectedGameObject.name);
    }

    [Fact]
    public void SlidesAdvanceOnTheirOwnAndWrapToTheFirst()
    {
        var slides = new GameObject("Slides").transform;
        var dots = new GameObject("Dots");
        for (int i = 0; i < 3; i++)
        {
            // Only the first slide starts opaque.
            Add<Image>("Slide" + i, slides).color = new Color(1, 1, 1, i == 0 ? 1 : 0);
            Add<Image>("Dot" + i, dots.transform);
        }
        var slider = Add<SlidesManager>("Slider");
        slider.slidesTransform = slides;
        slider.slideDotsIndicator = dots;
        // Sets the private transition time to 2 seconds.
        Set(slider, "transitionTime", 2f);
        // Alpha values are rounded to two decimals so the comparisons are exact.
        float[] Alphas(Component parent) => parent.GetComponentsInChildren<Image>().Select(g => (float)System.Math.Round(g.color.a, 2)).ToArray();

        Player.RunSeconds(3.5f);
        // After 3.5 seconds the second slide shows; its dot is full and the others sit at 0.2.
        Assert.Equal(new[] { 0f, 1f, 0f }, Alphas(slides));
        Assert.Equal(new[] { 0.2f, 1f, 0.2f }, Alphas(dots.transform));
        Player.RunSeconds(4f);
        // Four seconds later it has wrapped back to the first slide.
        Assert.Equal(new[] { 1f, 0f, 0f }, Alphas(slides));
        Assert.Equal(new[] { 1f, 0.2f, 0.2f }, Alphas(dots.transform));
    }
    [Fact]
    public void PopUpRunsOnlyValidAndConfirmPasswordWaitsForAMatch()
    {
        Start(owner: false);
        GenericPopUp popUp = manager.genericPopUp;
        Button valid = popUp.validButtonTextObject.GetComponentInParent<Button>();
        var calls = new List<string>();
        manager.RequestModal("Supprimer ?", () => calls.Add("valid"), () => calls.Add("cancel"));
        Assert.True(valid.Click());
        // Valid runs only its own callback, never cancel, and then the pop-up closes.
        Assert.Equal(new[] { "valid" }, calls);
        Assert.False(popUp.gameObject.activeSelf);

        var confirm = Add<ConfirmPassword>("Confirm", manager);
        confirm.pw1 = Add<TMP_InputField>("Password", confirm);
        confirm.pw2 = Add<TMP_InputField>("Again", confirm);
        confirm.pw1.text = "ancien";
        string confirmed = null;
        confirm.RequestConfirmation(p => confirmed = p);
        // Requesting a confirmation clears the first field.
        Assert.Equal("", confirm.pw1.text);
        confirm.pw1.text = "motdepasse1";
        confirm.pw2.text = "motdepasse2";
        confirm.Confirm();
        // A mismatch shows the modal with no valid button, keeps the form open, and hands over
        // nothing.
        Assert.Equal("Les mots de passe ne sont pas identiques", popUp.titleTextObject.text);
        Assert.False(valid.gameObject.activeSelf);
        Assert.True(confirm.gameObject.activeSelf);
        Assert.Null(confirmed);
        confirm.pw2.text = "motdepasse1";
        confirm.Confirm();
        // Once the fields match, the password is passed on and the form hides.
        Assert.Equal("motdepasse1", confirmed);
        Assert.False(confirm.gameObject.activeSelf);
    }

    [Fact]
    public void AccordionBandeauAndPasswordToggle()
    {
        var card = Add<RDVCard>("Card");
        card.consultationData = new Consultation { type = "URGNCY", scheduledAt = new System.DateTime(2026, 3, 2, 14, 30, 0), animal = new Animal { name = "Rex" } };
        var accordion = card.gameObject.AddComponent<Accordion>();
        accordion.dateTextObject = Add<TextMeshProUGUI>("Date", card);
        accordion.descriptionTextObject = Add<TextMeshProUGUI>("Description", card);
        accordion.plusGO = new GameObject("Plus");
        accordion.moinsGO = new GameObject("Moins");
        accordion.objectsToToggle = new List<GameObject> { new GameObject("Details") };
        Player.Frame();
        // The date is in long French form; the description is the type's label and the animal's
        // name.
        Assert.Equal("lundi 2 mars 2026 14:30", accordion.dateTextObject.text);
        Assert.Equal("Urgence - Rex", accordion.descriptionTextObject.text);
        accordion.Toggle();
        // Toggle hides the plus, shows the minus, and shows the details.
        Assert.Equal(new[] { false, true, true }, new[] { accordion.plusGO, accordion.moinsGO, accordion.objectsToToggle[0] }.Select(g => g.activeSelf));

        var bandeau = Add<ExpandBandeau>("Bandeau");
        var parts = new[] { "details", "collapse", "expand" }.Select(n => new GameObject(n)).ToArray();
        // Each private field is set from the object with the same name.
        foreach (GameObject part in parts) Set(bandeau, part.name, part);
        ExecuteEvents.Click(bandeau.gameObject);
        // The first click leaves only expand shown; the second restores details and collapse.
        Assert.Equal(new[] { false, false, true }, parts.Select(g => g.activeSelf));
        ExecuteEvents.Click(bandeau.gameObject);
        Assert.Equal(new[] { true, true, false }, parts.Select(g => g.activeSelf));

        var field = Add<TMP_InputField>("Password");
        field.contentType = TMP_InputField.ContentType.Password;
        field.textComponent = Add<TextMeshProUGUI>("Label", field);
        field.text = "secret1";
        var eye = Add<TogglePassword>("Eye", field);
        Player.Frame();
        // The masked text has one asterisk per character.
        Assert.Equal("*******", field.textComponent.text);
        ExecuteEvents.PointerDown(eye.gameObject);
        // Holding the eye shows the plain text, and releasing it masks the text again.
        Assert.Equal("secret1", field.textComponent.text);
        ExecuteEvents.PointerUp(eye.gameObject);
        Assert.Equal("*******", field.textComponent.text);
    }

    [Fact]
    public void ClockCallingDotsLinksSceneAndOrientation()
    {
        var clock = new GameObject("Clock");
        clock.AddComponent<TextMeshProUGUI>();
        var fitter = clock.AddComponent<ContentSizeFitter>();
        fitter.horizontalFit = ContentSizeFitter.FitMode.PreferredSize;
        clock.AddComponent<CurrentDateTime>();
        var calling = Add<TextMeshProUGUI>("Calling");
        calling.gameObject.AddComponent<Funny>();
        Player.Frame();
        string day = System.DateTime.Now.ToString("dddd d MMMM yyyy", System.Globalization.CultureInfo.CreateSpecificCulture("fr-FR"));
        // The text starts with the French day, capitalized.
        Assert.StartsWith(char.ToUpper(day[0]) + day.Substring(1, day.IndexOf(' ')), clock.GetComponent<TMP_Text>().text);
        // The size fitter ends up disabled after the first frame.
        Assert.False(fitter.enabled);
        var dots = new List<string>();
        for (int i = 0; i < 5; i++) { dots.Add(calling.text); Player.RunSeconds(0.25f); }
        // Every quarter second the dots cycle: three, none, one, two, then three again.
        Assert.Equal(new[] { "Appel en cours...", "Appel en cours", "Appel en cours.", "Appel en cours..", "Appel en cours..." }, dots);

        var link = Add<OpenUrl>("Link");
        link.url = "https://example.org/cgu";
        link.OpenURL();
        // The URL reaches Application.OpenedUrls.
        Assert.Equal("https://example.org/cgu", Application.OpenedUrls.Last());
        Add<ScreenSetter>("Screen");
        var open = Add<OpenScene>("Open");
        open.sceneName = "Mobile";
        Player.Frame();
        Assert.Equal(ScreenOrientation.Portrait, Screen.orientation);
        // ScreenSetter locks the screen to portrait and turns off the other rotations.
        Assert.False(Screen.autorotateToLandscapeLeft || Screen.autorotateToLandscapeRight || Screen.autorotateToPortraitUpsideDown);
        open.Open();
        Player.Frame();
        // Open loads the scene named in sceneName.
        Assert.Equal("Mobile", UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
    }
}
