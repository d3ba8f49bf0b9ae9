/*
 * Tests the file dialogs and the image and text tools. The save and open samples read paths queued
 * on StandaloneFileBrowser, so each click takes the next path in place of a real dialog;
 * FileSelector is queued in the same way. Texture tests build small coloured textures and check
 * the exact pixels that cropping, letterboxing and rotation give. The signature and displayer
 * tests follow a drawing from the canvas into a displayer, then resize it for sending.
 */
using System.IO;
using System.Linq;
using SFB;
using Susanin.FSE;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static SharedWidgetTests;
using static Texture2DExtensions;

/// <summary>Files, and the image and text tools.</summary>
public class FileAndImageTests : AppTest
{
    [Fact]
    public void SampleButtonsSaveAndOpenTheFilesChosenInTheDialogs()
    {
        string note = Path.Combine(dataDir, "note.txt"), red = Path.Combine(dataDir, "red");
        var saveText = Add<CanvasSampleSaveFileText>("SaveText");
        var saveImage = Add<CanvasSampleSaveFileImage>("SaveImage");
        var openText = Add<CanvasSampleOpenFileText>("OpenText");
        openText.output = Add<Text>("Output", openText);
        var openTexts = Add<CanvasSampleOpenFileTextMultiple>("OpenTexts");
        openTexts.output = Add<Text>("Output", openTexts);
        var openImage = Add<CanvasSampleOpenFileImage>("OpenImage");
        openImage.output = Add<RawImage>("Output", openImage);
        Player.Frame();

        // With no path queued the dialog comes back empty, so the click works but nothing is
        // written.
        Assert.True(saveText.GetComponent<Button>().Click());
        Assert.Empty(Directory.GetFiles(dataDir, "*.txt"));
        StandaloneFileBrowser.QueueSave(note);
        saveText.GetComponent<Button>().Click();
        // The image sample is given a path without an extension and is read back as red.png, 100
        // by 100 and red in the middle.
        StandaloneFileBrowser.QueueSave(red);
        saveImage.GetComponent<Button>().Click();
        Assert.Equal("Example text created by StandaloneFileBrowser", File.ReadAllText(note));

        StandaloneFileBrowser.QueueOpen(note);
        openText.GetComponent<Button>().Click();
        StandaloneFileBrowser.QueueOpen(note, note);
        openTexts.GetComponent<Button>().Click();
        StandaloneFileBrowser.QueueOpen(red + ".png");
        openImage.GetComponent<Button>().Click();
        // Opening finishes over several frames, so the test waits for both outputs before checking
        // them.
        Wait(() => openImage.output.texture != null && openTexts.output.text != "");
        Assert.Equal(File.ReadAllText(note), openText.output.text);
        // The multiple-open sample joins the files' texts, so opening the same note twice gives
        // its text twice.
        Assert.Equal(File.ReadAllText(note) + File.ReadAllText(note), openTexts.output.text);
        var image = (Texture2D)openImage.output.texture;
        Assert.Equal((100, 100), (image.width, image.height));
        Assert.Equal(Color.red, image.GetPixel(50, 50));
    }

    [Fact]
    public void FileSelectorChoicesAreSavedAndJoinedToTheChat()
    {
        // The chat needs a signed-in clinic.
        Start(owner: false);
        SignInClinic();
        string report = Path.Combine(dataDir, "report.txt");
        var saver = Add<TextSaver>("Saver");
        saver.selector = Add<FileSelector>("Selector", saver);
        saver.text = Add<InputField>("Text", saver);
        saver.text.text = "Chat très calme";
        FileSelector.QueuePick(report);
        saver.OnSaveClick();
        Assert.Equal("Chat très calme", File.ReadAllText(report));

        Add<TchatsLister>("Lister");
        var chat = new GameObject("Chat");
        // The chat object is built inactive and its private fields set before activation, so
        // TchatsManager starts with every reference in place.
        chat.SetActive(false);
        var tchats = chat.AddComponent<TchatsManager>();
        var pieces = new GameObject("Pieces").transform;
        // Each attachment row shows its file name in a child text.
        var holder = Prefab.Build("Piece", g => Set(g.AddComponent<PieceJointeHolder>(), "text", Add<TextMeshProUGUI>("Name", g.transform)));
        foreach (var (field, value) in new (string, object)[] { ("tchatCapsulesTransform", chat.transform), ("tchatMessagesTransform", chat.transform),
            ("tchatInputField", Add<TMP_InputField>("Input", chat.transform)), ("sendMessageButton", Add<Button>("Send", chat.transform)), ("sendFileButton", Add<Button>("File", chat.transform)),
            ("piecesJointesTransform", pieces), ("pieceJointeHolderPrefab", holder.GetComponent<PieceJointeHolder>()) })
            Set(tchats, field, value);
        var joiner = chat.AddComponent<PieceJointeJoiner>();
        Set(joiner, "manager", tchats);
        // Joiner and saver share one selector, so the path queued next goes to the joiner.
        joiner.selector = saver.selector;
        chat.SetActive(true);

        FileSelector.QueuePick(report);
        joiner.OnLoadClick();
        Wait(() => pieces.childCount == 1);
        Assert.Equal("report.txt", pieces.GetComponentInChildren<TMP_Text>().text);
        // The attachment holds the file's exact bytes and shows only its file name.
        Assert.Equal(File.ReadAllBytes(report), pieces.GetComponentInChildren<PieceJointeHolder>().data);
    }

    /// <summary>Three upright stripes: green, red, blue.</summary>
    static Texture2D Stripes(int width, int height)
    {
        var tex = new Texture2D(width, height);
        // For pixel i the column is i % width, and column × 3 / width gives the stripe: with width
        // 6, columns 0–1 are green, 2–3 red and 4–5 blue.
        tex.SetPixels32(Enumerable.Range(0, width * height).Select(i => new[] { Green, Red, Blue }[i % width * 3 / width]).ToArray());
        return tex;
    }

    /// <summary>
    /// Clear is fully transparent black, the colour Color.clear gives as Color32.
    /// </summary>
    static Color32 Green = new Color32(0, 255, 0, 255), Red = new Color32(255, 0, 0, 255), Blue = new Color32(0, 0, 255, 255), Clear = new Color32(0, 0, 0, 0);

    [Fact]
    public void CropKeepsTheMiddleAndLetterboxFillsTheBands()
    {
        // Cropping 6×2 to a square keeps the middle two columns, so every pixel is red.
        Texture2D source = Stripes(6, 2);
        Assert.All(source.ResampleAndCrop(2, 2).GetPixels32(), c => Assert.Equal(Red, c));
        // 12×4 scales down by two and crops in the same way, so it is still all red.
        Assert.All(Stripes(12, 4).ResampleAndCrop(2, 2).GetPixels32(), c => Assert.Equal(Red, c));

        // Fitting 6×2 into 6×6 adds two clear rows of 6 pixels above and below, which gives the 12
        // clear pixels at each end.
        Color32[] boxed = source.ResampleAndLetterbox(6, 6, Color.clear).GetPixels32();
        Color32[] image = source.GetPixels32();
        Assert.Equal(Enumerable.Repeat(Clear, 12).Concat(image).Concat(Enumerable.Repeat(Clear, 12)), boxed);
    }

    [Theory]
    [InlineData(Rotation.Left, "CADB")]
    [InlineData(Rotation.Right, "BDAC")]
    [InlineData(Rotation.HalfCircle, "DCBA")]
    public void RotateTurnsTheTexture(Rotation rotation, string expected)
    {
        // A B bottom row, C D top row; a 2x1 strip turns upright on a quarter turn.
        var tex = new Texture2D(2, 2);
        // Each pixel stores its letter in the red byte, so the turned pixel order can be read back
        // as text.
        tex.SetPixels32("ABCD".Select(c => new Color32((byte)c, 0, 0, 255)).ToArray());
        tex.Rotate(rotation);
        Assert.Equal(expected, new string(tex.GetPixels32().Select(c => (char)c.r).ToArray()));

        var strip = new Texture2D(2, 1);
        strip.SetPixels32(new[] { Red, Blue });
        strip.Rotate(rotation);
        // A quarter turn swaps width and height; a half turn keeps them.
        Assert.Equal(rotation == Rotation.HalfCircle ? (2, 1) : (1, 2), (strip.width, strip.height));
    }

    [Theory]
    [InlineData("Clément à 10€", "Cl\\u00e9ment \\u00e0 10\\u20ac")]
    public void NonAsciiIsEscapedAndReadBack(string text, string escaped)
    {
        Assert.Equal(escaped, JSONUtilities.EncodeNonAsciiCharacters(text));
        Assert.Equal(text, JSONUtilities.DecodeEncodedNonAsciiCharacters(escaped));
        Assert.Equal(text, JSONObject.Create("{\"v\":\"" + escaped + "\"}")["v"].GetCleanString());
    }

    /// <summary>
    /// The rows show outer whitespace trimmed, line breaks and tabs inside turned into escapes,
    /// quotes and backslashes escaped, and the NUL character dropped.
    /// </summary>
    [Theory]
    [InlineData("  a\r\nb \t", "a\\r\\nb")]
    [InlineData("dit \"oui\"", "dit \\\"oui\\\"")]
    [InlineData("c:\\dossier\0", "c:\\\\dossier")]
    public void CleanEscapeEverythingEscapesForJson(string text, string expected) =>
        Assert.Equal(expected, JSONUtilities.CleanEscapeEverything(text));

    [Fact]
    public void SignatureIsCopiedIntoADirtyDisplayerAndSentResized()
    {
        var panel = new GameObject("Signature");
        panel.SetActive(false);
        var handler = panel.AddComponent<SignatureHandler>();
        handler.image = Add<RawImage>("Canvas", panel.transform);
        handler.drawable = handler.image.gameObject.AddComponent<FreeDraw.Drawable>();
        handler.image.texture = handler.drawable.drawable_texture;
        handler.displayer = Add<ImageDisplayer>("Displayer");
        handler.displayer.image = handler.displayer.gameObject.AddComponent<Image>();
        panel.SetActive(true);
        // The stroke is red across y = 100 from x = 100 to 200; Validate copies the canvas to the
        // displayer and closes the panel.
        handler.drawable.Stroke(new Vector2(100, 100), new Vector2(200, 100));
        handler.Validate();
        // A stroke after Validate must not reach the displayer, which shows that it holds its own
        // copy.
        handler.drawable.Stroke(new Vector2(300, 50));
        Assert.True(handler.displayer.IsDirty);
        Assert.False(panel.activeSelf);
        Texture2D shown = handler.displayer.image.sprite.texture;
        Assert.Equal(Color.red, shown.GetPixel(150, 100));
        Assert.Equal(handler.drawable.Reset_Colour, shown.GetPixel(300, 50));
        // Opening the panel again clears the canvas.
        panel.SetActive(true);
        Assert.Equal(handler.drawable.Reset_Colour, handler.drawable.drawable_texture.GetPixel(300, 50));

        // Sent through JSON and back, the drawing keeps its pixels at the resized size.
        Texture2D sent = handler.displayer.GetResizedTexture().GetPictureAsJson().GetJsonAsPicture();
        Assert.Equal((512, 256), (sent.width, sent.height));
        Assert.Equal(Color.red, sent.GetPixel(150, 100));
    }

    /// <summary>
    /// The longer side is brought down to 512 with the ratio kept: 2000×1000 gives 512×256 and
    /// 300×1200 gives 128×512; smaller images are not enlarged.
    /// </summary>
    [Theory]
    [InlineData(2000, 1000, 512, 256)]
    [InlineData(300, 1200, 128, 512)]
    [InlineData(100, 50, 100, 50)]
    public void DisplayerResizesToFitTheMaximumSize(int width, int height, int resizedWidth, int resizedHeight)
    {
        var displayer = Add<ImageDisplayer>("Displayer");
        displayer.image = displayer.gameObject.AddComponent<Image>();
        displayer.Display(new Texture2D(width, height));
        Texture2D resized = displayer.GetResizedTexture();
        Assert.Equal((resizedWidth, resizedHeight), (resized.width, resized.height));
        Assert.Equal(Color.white, resized.GetPixel(resizedWidth / 2, resizedHeight / 2));
    }
}
