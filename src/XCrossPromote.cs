/*
 * Loads a list of games to cross-promote from Unity RemoteSettings and shows one at a time in a
 * canvas popup. A single persistent instance reads a comma-separated id list and builds one
 * CrossPromoteGameData per id from per-game keys, then starts a coroutine that downloads each
 * image into a sprite. Show picks an entry by 1-based index or in turn, fills in the title,
 * description and image, and enables the canvas. GotoGame opens the shown entry's store link and
 * hides the popup. Settings are parsed in Awake when cached values exist, otherwise on the Updated
 * event, and again each time RemoteSettings reports completion.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Holds one promoted game's text and links as read from settings; sprite stays null until its
/// image download produces a texture.
/// </summary>
public class CrossPromoteGameData
{
    public string title;
    public string desc;
    public string imageUrl;
    public string storeUrl;

    public Sprite sprite;
}

public class XCrossPromote : MonoBehaviour
{
    public List<CrossPromoteGameData> crossPromoteGameDatas = new List<CrossPromoteGameData>();

    /// <summary>
    /// Becomes true once settings have been parsed; when Awake finds no cached settings it stays
    /// false until HandleRemoteSettings runs.
    /// </summary>
    public bool Ready;

    /// <summary>
    /// Count of entries kept by the last parse; Show uses it both as the upper index limit and as
    /// the modulus for taking entries in turn.
    /// </summary>
    private int maxPromote;
    /// <summary>
    /// Advanced by each in-turn Show and never reset on reload; the modulo in Show keeps it in
    /// range if the list shrinks.
    /// </summary>
    private int currentPromote;

    private CrossPromoteGameData showingGameData;
    private Canvas canvas;
    private CanvasScaler canvasScaler;
    private Text titleText;
    private Text descText;
    private Image mainImage;
    private Button closeButton;
    private Button playButton;

    public string crossPromoteGameId { get; private set; }
    public string DefaultCrossPromoteGameId = "";

    private static XCrossPromote _instance;
    public static XCrossPromote Instance { get { return _instance; } }

    private bool bFirstUpdate = true;

    void Awake()
    {
        // A second copy destroys its whole GameObject and returns before reading any settings.
        if (_instance != null && _instance != this)
        {
            Destroy(this.gameObject);
            return;
        }
        else
        {
            _instance = this;
        }
        DontDestroyOnLoad(gameObject);

        crossPromoteGameId = RemoteSettings.GetString("CrossPromote", DefaultCrossPromoteGameId);
        crossPromoteGameDatas.Clear();
        // With no cached settings there is nothing to read yet, so loading waits for the Updated
        // event and Ready stays false until it comes.
        if (RemoteSettings.GetCount() == 0)
        {
            // Listen to future updates from the server.
            RemoteSettings.Updated += HandleRemoteSettings;
            Ready = false;
            return;
        }
        else
        {
            HandleRemoteSettings();
            Ready = true;
        }
    }

    void Start()
    {
        RemoteSettings.Completed += HandleCompleteRemoteSettings;

        canvas = GetComponent<Canvas>();
        canvas.enabled = true;
        // The canvas starts enabled but placed off screen; the first Update switches it to
        // screen-space overlay and disables it, so it stays hidden until Show.
        canvas.transform.position = new Vector2(10000, 10000);
        canvasScaler = GetComponent<CanvasScaler>();
        // Each Find needs a child with that exact name; if one is missing, GetComponent is called
        // on null and throws.
        titleText = transform.Find("Title").GetComponent<Text>();
        descText = transform.Find("Desc").GetComponent<Text>();
        mainImage = transform.Find("Image").GetComponent<Image>();
        closeButton = transform.Find("CloseButton").GetComponent<Button>();
        playButton = transform.Find("PlayButton").GetComponent<Button>();

        // In portrait orientation both buttons are shrunk to 80 percent.
        if(Screen.width < Screen.height)
        {
            Vector3 localScale = new Vector3(0.8f, 0.8f, 1.0f); 
            playButton.transform.localScale = localScale;
            closeButton.transform.localScale = localScale;
        }

    }

    void Update()
    {
        if (bFirstUpdate)
        {
            canvas.renderMode = RenderMode.ScreenSpaceOverlay;
            canvas.enabled = false;
            bFirstUpdate = false;
        }
    }

    void HandleRemoteSettings()
    {
        // Example: "3,x,,7" splits into "3", "x" and "7" because empty entries are dropped; "x"
        // fails TryParse and is skipped, and ids 3 and 7 read keys such as Game3Title and
        // Game7StoreUrl.
        crossPromoteGameId = RemoteSettings.GetString("CrossPromote", DefaultCrossPromoteGameId);
        maxPromote = 0;
        if (crossPromoteGameId.Length > 0)
        {
            crossPromoteGameDatas.Clear();
            string[] crossPromoteGameIds = crossPromoteGameId.Split(new char[] { ',' }, System.StringSplitOptions.RemoveEmptyEntries);
            for (int i = 0; i < crossPromoteGameIds.Length; i++)
            {
                int gameId = -1;                
                if (int.TryParse(crossPromoteGameIds[i], out gameId))
                {
                    CrossPromoteGameData gameData = new CrossPromoteGameData();
                    gameData.title = RemoteSettings.GetString("Game" + gameId + "Title", "");
                    gameData.desc = RemoteSettings.GetString("Game" + gameId + "Desc", "");
                    gameData.imageUrl = RemoteSettings.GetString("Game" + gameId + "ImageUrl", "");
                    gameData.storeUrl = RemoteSettings.GetString("Game" + gameId + "StoreUrl", "");

                    // An entry is kept if it has either link, so one with only a store URL still
                    // starts a download with an empty image URL.
                    if (gameData.imageUrl.Length > 0 || gameData.storeUrl.Length > 0)
                    {
                        crossPromoteGameDatas.Add(gameData);
                        // The sprite arrives later, so a Show right after a reload may display the
                        // text with no image.
                        StartCoroutine(GetTexture(gameData));
                        maxPromote++;
                    }
                }
            }
        }
        Ready = true;
    }

    void HandleCompleteRemoteSettings(bool wasUpdatedFromServer, bool settingsChanged, int serverResponse)
    {
        HandleRemoteSettings();
    }

    public CrossPromoteGameData GetRandomCrossPromoteGameData()
    {
        if (crossPromoteGameDatas.Count == 0)
        {
            return null;
        }

        // The integer overload of Random.Range excludes its upper bound, so the index is always
        // valid.
        int index = Random.Range(0, crossPromoteGameDatas.Count);
        return crossPromoteGameDatas[index];
    }

    public void Show(int index = 0)
    {
        showingGameData = null;
        // An index of 0 or below takes entries in turn, and 1 to maxPromote picks that entry; a
        // larger index shows nothing and leaves showingGameData null. With 3 entries, repeated
        // Show() calls display entries 0, 1, 2, 0.
        if (maxPromote > 0)
        {
            if (index > 0)
            {
                if (index <= maxPromote)
                {
                    showingGameData = crossPromoteGameDatas[index - 1];
                    if (titleText)
                    {
                        titleText.text = showingGameData.title;
                    }
                    if (descText)
                    {
                        descText.text = showingGameData.desc;
                    }
                    if (mainImage)
                    {
                        mainImage.sprite = showingGameData.sprite;
                        ResizeImage();
                    }
                
                    canvas.enabled = true;
                }
            }
            else
            {
                showingGameData = crossPromoteGameDatas[currentPromote % maxPromote];
                if (titleText)
                {
                    titleText.text = showingGameData.title;
                }
                if (descText)
                {
                    descText.text = showingGameData.desc;
                }
                if (mainImage)
                {
                    mainImage.sprite = showingGameData.sprite;
                    ResizeImage();
                }

                currentPromote++;
                canvas.enabled = true;
            }
        }
    }

    public void Hide()
    {
        showingGameData = null;
        canvas.enabled = false;
    }

    public void GotoGame()
    {
        // Needs a preceding successful Show; after Hide, or after a Show that displayed nothing,
        // showingGameData is null.
        Application.OpenURL(showingGameData.storeUrl);

        Hide();
    }

    IEnumerator GetTexture(CrossPromoteGameData gameData) {
        WWW www = new WWW(gameData.imageUrl);
        yield return www;

        if (www.texture)
        {
            // The sprite covers the whole texture with a centre pivot and the default 100 pixels
            // per unit.
            gameData.sprite = Sprite.Create(www.texture, new Rect(0, 0, www.texture.width, www.texture.height), new Vector2(0.5f, 0.5f));
        }
        www.Dispose();
    }

    void ResizeImage()
    {
        // With no image yet (downloading, failed, or a store link only) the image stays blank.
        if(mainImage && showingGameData.sprite)
        {
            mainImage.SetNativeSize();

            // Multiplying by 100 undoes the default pixels per unit and gives the image size in
            // pixels.
            float originalWidth = showingGameData.sprite.bounds.size.x * 100.0f;
            float originalHeight = showingGameData.sprite.bounds.size.y * 100.0f;
            Vector2 canvasSize = canvas.GetComponent<RectTransform>().sizeDelta;
            // Example for a 1920x1080 landscape image: scaleHeight is 1, and on a canvas 1280 wide
            // scaleWidth is 1280/1920, so the final scale is about 0.667 and the image fits the
            // canvas width.
            float scaleHeight = 1080.0f / originalHeight;
            if (originalWidth > originalHeight)
            {
                if(canvasSize.x < 1920.0f)
                {
                    float scaleWidth = canvasSize.x / (originalWidth * scaleHeight);
                    mainImage.transform.localScale = new Vector3(scaleWidth * scaleHeight, scaleWidth * scaleHeight, 1.0f);
                }
                else
                {
                    mainImage.transform.localScale = new Vector3(scaleHeight, scaleHeight, 1.0f);
                }
            }
            else
            {
                // Portrait or square images use a smaller width threshold. Example for 600x1200:
                // scaleHeight is 0.9; on a canvas 500 wide the scale becomes 500/600, about 0.833,
                // and on one 800 wide it stays 0.9.
                if(canvasSize.x < 607.5f)
                {
                    float scaleWidth = canvasSize.x / (originalWidth * scaleHeight);
                    mainImage.transform.localScale = new Vector3(scaleWidth * scaleHeight, scaleWidth * scaleHeight, 1.0f);
                }
                else
                {
                    mainImage.transform.localScale = new Vector3(scaleHeight, scaleHeight, 1.0f);
                }
            }
        }

    }
}
