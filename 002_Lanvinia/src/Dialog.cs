/*
 * This shows one dialog window at a time, with localised text, an optional headline and image, and
 * up to btChoice.Length choice buttons, then reports the chosen index to a callback. The static
 * show overloads route to the instance stored in _i by Start. Layout runs in a fixed order: texts
 * are set, the window is shown, the image is sized, height and anchor are computed, then buttons
 * are stacked and the panel grows by their height. alignright is static and persists between
 * calls; only the overloads taking alRight change it.
 */
using System;
using PRIVIVAN.Model;
using UnityEngine;

public class Dialog : WindowControl
{
    public UILabel _text;
    public UILabel _headline;
    public UITexture _image;
    public UITexture _imagebg;
    public UISprite pnlMain;
    public UIAnchor pnlaMain;
    public UICraftyImageButton[] btChoice;
    public UILabel[] btChoiceText;
    /// <summary>
    /// The callback receives a zero-based choice index, or -1 when a dialog without buttons is
    /// dismissed.
    /// </summary>
    public delegate void dlgResult(int resid);
    public struct ImageSize
    {
        public ImageSize(int _w, int _h)
        {
            w = _w;
            h = _h;
        }
        public int w;
        public int h;
    }
    private dlgResult callback;
    private bool isButtonDlg;
    private static bool alignright;

    public static Dialog _i;
    private ImageSize isize;
    private float buttonTotalHeight;

    // Use this for initialization
    void Start()
    {
        _i = this;
    }

    /// <summary>
    /// The base width is 628 at x 14. Widening by deltaw also moves the panel left by the same
    /// amount, so x plus width stays 642. For example, deltaw 64 gives width 692 at x -50.
    /// </summary>
    private void resizePanelWidth(float deltaw)
    {
        float newWidth = 628 + deltaw;
        float newPosX = 14 - deltaw;

        Vector3 pos = pnlMain.cachedTransform.localPosition;
        pos.x = newPosX;
        pnlMain.cachedTransform.localPosition = pos;
        pos = pnlMain.cachedTransform.localScale;
        pos.x = newWidth;
        pnlMain.cachedTransform.localScale = pos;
    }



    /// <summary>
    /// Returns whether an image is shown, and leaves its display size in isize for later layout.
    /// </summary>
    private bool handleImageDisplay(string image)
    {
        if (image != string.Empty)
        {


            Texture2D tex2d = GlobalImgRepo.Get(image);

            if (tex2d == null)
            {
                // The name "99" falls back to no image without logging a warning.
                if (image != "99")
                {

                    Debug.LogWarning("Unable to Set Dialogue image '" + image + "'");
                }
                image = string.Empty;
            }
            else
            {
                _image.mainTexture = tex2d;
            }



        }

        if (image == string.Empty)
        {
            if (_image != null)
                NGUITools.SetActive(_image.gameObject, false);
            if (_imagebg != null)
                NGUITools.SetActive(_imagebg.gameObject, false);

            _text.transform.localPosition = new Vector3(39f, -80f, 0f);
            _text.lineWidth = 560;

            // A 64x64 isize is treated by later layout as no extra width.
            isize = new ImageSize(64, 64);
            resizePanelWidth(0f);

            return false;
        }

        NGUITools.SetActive(_image.gameObject, true);
        NGUITools.SetActive(_imagebg.gameObject, true);

        isize = new ImageSize(_image.mainTexture.width, _image.mainTexture.height);

        // The longer side is clamped to 64..256 and the other side is scaled to keep the aspect
        // ratio. For example, 512x128 becomes 256x64, and 32x16 is enlarged to 64x32.
        if (isize.w < isize.h)
        {
            float nh = Mathf.Clamp(isize.h, 64, 256);
            isize.w = Mathf.FloorToInt((nh / isize.h) * isize.w);
            isize.h = Mathf.FloorToInt(nh);
        }
        else
        {
            float nw = Mathf.Clamp(isize.w, 64, 256);
            isize.h = Mathf.FloorToInt((nw / isize.w) * isize.h);
            isize.w = Mathf.FloorToInt(nw);
        }

        _image.cachedTransform.localScale = new Vector3(isize.w, isize.h);
        _imagebg.cachedTransform.localScale = _image.cachedTransform.localScale;

        _text.transform.localPosition = new Vector3(116f, -80f, 0f);
        _text.lineWidth = 483;
        resizePanelWidth(isize.w - 64f);

        return true;
    }




    private void handleNoButtons()
    {
        for (int i = 0; i < btChoice.Length; i++)
        {
            NGUITools.SetActive(btChoice[i].gameObject, false);
        }
        buttonTotalHeight = 0f;
    }

    private void setTexts(string normalText, string headline)
    {
        var l = LanveLio.instance;

        string text = l.Get(normalText);

        if (text == null)
            text = string.Empty;

        // [hl] tags become NGUI colour codes: white to open and [-] to close.
        text = text.Replace("[hl]", "[FFFFFF]").Replace("[/hl]", "[-]");

        _text.text = text;

        if (headline == null)
            headline = string.Empty;

        _headline.text = l.Get(headline);


    }

    private int updateWindowSize(bool hasImage, bool hasButtons)
    {
        float newAbsoluteXOffset = 628f;
        float imageOffsetX = 0;
        // Height is the scaled text height plus 100, with a minimum of 170. With an image it is at
        // least the image height plus 96.
        float newWindowHeight = Mathf.Max(_text.relativeSize.y * _text.transform.localScale.y + 100f, 170f + 0);

        if (hasImage)
        {
            newWindowHeight = Mathf.Max(newWindowHeight, isize.h - 64f + 160f);

            // A centred window is shifted right by half the extra image width, matching the
            // leftward growth from resizePanelWidth.
            if (!alignright)
                imageOffsetX = (isize.w - 64f) / 2f;
        }

        if (alignright)
        {
            pnlaMain.side = UIAnchor.Side.Right;
            pnlaMain.absoluteOffset.x = -newAbsoluteXOffset - 10;
        }
        else
        {
            pnlaMain.side = UIAnchor.Side.Center;
            pnlaMain.absoluteOffset.x = -newAbsoluteXOffset / 2 + imageOffsetX;
        }
        // Without buttons, the final height is applied here; with buttons, the caller adds the
        // button height afterwards.
        if (!hasButtons)
        {
            handleNoButtons();

            Vector3 nsz = pnlMain.transform.localScale;
            nsz.y = newWindowHeight;
            pnlMain.transform.localScale = nsz;
            pnlaMain.absoluteOffset.y = Mathf.RoundToInt(newWindowHeight / 2f);

            NGUITools.MakePixelPerfect(pnlMain.transform);
        }

        return Mathf.RoundToInt(newWindowHeight);

    }

    private int showInstance(string txt, string image = "", string headline = "", dlgResult result = null, bool hasButtons = false)
    {
        setTexts(txt, headline);

        // Each show replaces the callback, so only the latest dialog's callback can fire.
        this.callback = result;
        this.isButtonDlg = hasButtons;

        showWindow();

        bool hasImage = handleImageDisplay(image);

        int bounds = updateWindowSize(hasImage, hasButtons);

        return bounds;
    }

    private void displayButtons(string[] btcap)
    {
        var l = LanveLio.instance;

        float needheight = 0;
        float[] ypos = new float[7];

        for (int i = 0; i < btChoice.Length; i++)
        {
            if (btcap.Length > i)
            {
                NGUITools.SetActive(btChoice[i].gameObject, true);

                btChoiceText[i].text = l.Get(btcap[i]);
                Vector2 bounds = MeasureTools.LabelPixelSize(btChoiceText[i]);

                btChoice[i].target.cachedTransform.localScale = new Vector3(580f, bounds.y + 20, 1f);
                ypos[i] = 17 + 0;
                // Each new button sits at y 17 and every earlier one moves up by its height plus
                // 23, so the first caption ends on top. For example, two labels 20 high place
                // button 0 at 60 and button 1 at 17, with needheight 86.
                for (int j = 0; j < i; j++)
                {
                    ypos[j] += bounds.y + 20 + 3;
                }
                needheight += bounds.y + 20 + 3;

            }
            else
            {
                NGUITools.SetActive(btChoice[i].gameObject, false);
            }
        }

        for (int i = 0; i < btcap.Length; i++)
        {
            btChoice[i].transform.localPosition = new Vector3(20f, ypos[i], -1f);
        }

        buttonTotalHeight = needheight;
    }



    private void showInstance(string txt, string image, string headline, string[] btcap, dlgResult result)
    {
        int bounds = showInstance(txt, image, headline, result, true);

        displayButtons(btcap);

        // A width other than 64 counts as having an image; a 64-wide image adds no width either
        // way.
        updateButtonSize(isize.w != 64);

        float pheight = bounds + buttonTotalHeight;

        Vector3 nsz = pnlMain.cachedTransform.localScale;
        nsz.y = pheight;
        pnlMain.cachedTransform.localScale = nsz;
        pnlaMain.absoluteOffset.y = Mathf.RoundToInt(pheight / 2);
    }


    public static void show(string txt, string image = "", string headline = "", dlgResult result = null)
    {

        _i.showInstance(txt, image, headline, result);
    }

    public static void show(string txt, string image, string headline, dlgResult result, bool alRight)
    {
        alignright = alRight;

        _i.showInstance(txt, image, headline, result);
    }

    public static void show(string txt, string image, string headline, string[] btcap, dlgResult result, bool alRight = false)
    {
        alignright = alRight;

        _i.showInstance(txt, image, headline, btcap, result);
    }

    /// <summary>
    /// Dialogs with buttons ignore cancel, so a choice must be clicked.
    /// </summary>
    public void cancelDialog()
    {
        if (!isButtonDlg)
            closeDialog(-1);
    }

    private void updateButtonSize(bool hasImage)
    {
        float extraWidth = hasImage ? (isize.w - 64f) : 0f;

        for (int i = 0; i < btChoice.Length; i++)
        {
            Vector3 btsz = btChoice[i].target.cachedTransform.localScale;
            btsz.x = 580f + extraWidth;
            btChoice[i].target.cachedTransform.localScale = btsz;

            btsz = btChoiceText[i].cachedTransform.localPosition;
            btsz.x = 290f + extraWidth / 2;
            btChoiceText[i].cachedTransform.localPosition = btsz;
        }
    }

    public void SetImage(string image)
    {
        bool hasImage = handleImageDisplay(image);

        // Whether buttons are present is inferred from buttonTotalHeight, which handleNoButtons
        // resets to 0.
        int bounds = updateWindowSize(hasImage, (buttonTotalHeight > 0f));

        if (buttonTotalHeight > 0f)
        {
            float pheight = bounds + buttonTotalHeight;

            Vector3 nsz = pnlMain.cachedTransform.localScale;
            nsz.y = pheight;
            pnlMain.cachedTransform.localScale = nsz;
            pnlaMain.absoluteOffset.y = Mathf.RoundToInt(pheight / 2);

            updateButtonSize(hasImage);
        }
    }

    public void closeDialog(int res)
    {
        closeWindow();

        // Dialogs without buttons always call back, including with -1; dialogs with buttons close
        // without a callback on -1.
        if (!isButtonDlg)
        {
            if (this.callback != null)
                this.callback(res);
            return;
        }

        if (res == -1)
            return;

        if (this.callback != null)
            this.callback(res);
    }

    public void closeDialog(GameObject snd)
    {
        // Senders are named "choice" followed by a one-based digit, and only one digit is read.
        // For example, "choice3" reports 2. Any other name closes as -1.
        if (snd.name.Length > 6 && snd.name.Substring(0, 6) == "choice")
        {
            int res = System.Convert.ToInt32(snd.name.Substring(6, 1));
            closeDialog(res - 1);
        }
        else
        {
            Debug.Log("Sender Closedialog name was " + snd.name);
            closeDialog(-1);
        }
    }

    public override void closeWindow()
    {
        // Voiceover playback stops before the window hides.
        VoiceoverSoundControl.Stop();
        hideWindow();
    }
}
