/*
 * Drives DefaultProgressBar in the scene that BootScene.New sets up, reading its view's children
 * under Canvas. The first test feeds progress, tips, rotating float tips and a replacement skin.
 * The second places a downloaded background before boot and checks that the bar uses it.
 */
using System.IO;
using System.Threading;
using Default;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class ProgressBarTests
{
    /// <summary>
    /// Finds a component by its path under the view's Canvas child.
    /// </summary>
    static T Child<T>(GameObject view, string path) { return view.transform.FindChild("Canvas/" + path).GetComponent<T>(); }

    [Fact]
    public void ProgressIsClampedAndShownWithTipAndFloatTipsInTurn()
    {
        BootScene.New();
        DefaultProgressBar bar = new DefaultProgressBar();
        GameObject view = bar.prefab;
        // The bundled background is 16 pixels wide.
        Assert.Equal(16, Child<Image>(view, "Image_bg").sprite.texture.width);

        // At half progress the label reads 50% and the mask is 500 of a full 1000 units wide.
        bar.UpdateProgress(0.5f);
        Assert.Equal("50%", Child<Text>(view, "Pivot/Label").text);
        Assert.Equal(500, Child<RectTransform>(view, "Pivot/LoadBar_mask").sizeDelta.x);
        Assert.Equal(0, Child<RectTransform>(view, "Pivot/LoadBar_mask/LoadBar_fx").localPosition.x);
        // Values outside 0 to 1 are clamped before display.
        bar.UpdateProgress(1.5f);
        Assert.Equal("100%", Child<Text>(view, "Pivot/Label").text);
        Assert.Equal(1000, Child<RectTransform>(view, "Pivot/LoadBar_mask").sizeDelta.x);
        bar.UpdateProgress(-1f);
        Assert.Equal("0%", Child<Text>(view, "Pivot/Label").text);

        bar.UpdateTip("tip");
        Assert.Equal("tip", Child<Text>(view, "Pivot/labTip").text);
        // A null tip shows as an empty label.
        bar.UpdateTip(null);
        Assert.Equal("", Child<Text>(view, "Pivot/labTip").text);

        bar.UpdateFloatTip(new[] { "a", "b" });
        bar.OnUpdate();
        // Quick updates still show the first float tip; it moves on only after two seconds of real
        // time.
        bar.OnUpdate();
        Assert.Equal("a", Child<Text>(view, "Pivot/labFloatTip").text);
        Thread.Sleep(2000);
        bar.OnUpdate();
        Assert.Equal("b", Child<Text>(view, "Pivot/labFloatTip").text);

        GameObject skin = (GameObject)Object.Instantiate(Resources.Load("Dialog/ProgressBar"));
        // After a new skin is set, updates go to it while the old view keeps its last text, and
        // Close deactivates the skin.
        bar.UpdateSkin(skin);
        bar.UpdateProgress(0.3f);
        Assert.Equal("30%", Child<Text>(skin, "Pivot/Label").text);
        Assert.Equal("0%", Child<Text>(view, "Pivot/Label").text);
        bar.Close();
        Assert.False(skin.activeSelf);
    }

    [Fact]
    public void NewestBackgroundReplacesTheDefault()
    {
        BootScene.New();
        byte[] png = File.ReadAllBytes(Path.Combine(Resources.folder, "Dialog/Image/Progress_bg.png"));
        // Byte 19 is the low byte of the PNG header's width field, so the copy reports a width of
        // 32.
        png[19] = 32;
        BootScene.Write(Application.persistentDataPath + "/RuntimeResource/Resources/ProgressBarBg.png.u", png);
        // Written before boot, so the bar built at start loads this file instead of the bundled
        // 16-pixel image.
        BootScene.Start();

        Assert.Equal(32, Child<Image>(GameObject.Find("ProgressBar(Clone)"), "Image_bg").sprite.texture.width);
    }
}
