/*
 * While enabled, renders the active camera into an off-screen texture once per Update, saves the
 * image on a background thread, and appends a line for each visible spawned human to gt.txt and
 * det.txt in the session folder. CameraManager supplies the camera and session path;
 * StartRecording and StopRecording flip enabled and raise events, and the disabled event runs
 * OnRecordingEnd to restore time scale, close the writers and play a sound. After secondsToRecord
 * times framesPerSecond images, the recorder stops and either starts a new session on the same
 * camera or, after maxRepetitions sessions, moves to the next camera until the cameras wrap
 * around.
 */
using UnityEngine;
using System;
using System.IO;
using System.Threading;
using System.Text;

public class ScreenRecorder : MonoBehaviour
{
    public enum Format { RAW, JPG, PNG, PPM };
    public Format format = Format.PPM;

    [HideInInspector]
    public Camera activeCamera;
    public CameraManager cameraManager;
    public GameObject hideGameObject;
    public RandomSpawner randomSpawner;
    public AudioSource endNotificationSource;

    /// <summary>
    /// Number for the next image; reset to 1 per session, so after an image is named it holds that
    /// image's number plus one.
    /// </summary>
    private int frameCounter = 1;
    /// <summary>
    /// Sessions recorded on one camera before moving to the next.
    /// </summary>
    private int maxRepetitions = 10;

    private int framesPerSecond = 15;
    private int secondsToRecord = 10;

    /// <summary>
    /// Read only when the render targets are first created in Update, which happens once for this
    /// component.
    /// </summary>
    private int renderTextureWidth = 800;
    private int renderTextureHeight = 600;

    /// <summary>
    /// Session folder path; when empty, uniqueFilename sets it to a screenshots folder.
    /// </summary>
    private string folder;
    private int sessionNumber;

    private System.IO.StreamWriter currentDetectionStreamWriter;
    private System.IO.StreamWriter currentGroundTruthStreamWriter;

    private Rect rect;
    private RenderTexture renderTexture;
    private Texture2D screenShot;

    /// <summary>
    /// Sessions completed on the current camera.
    /// </summary>
    private int repetitionCounter;

    public delegate void ScreenRecorderEnabled();
    public event ScreenRecorderEnabled OnScreenRecorderEnabled;

    public delegate void ScreenRecorderDisabled();
    public event ScreenRecorderDisabled OnScreenRecorderDisabled;

    void Start()
    {
        // Subscribed here so every StopRecording also runs the end-of-recording cleanup.
        OnScreenRecorderDisabled += OnRecordingEnd;
    }

    void OnDestroy()
    {
        // Destroying the component runs the same cleanup: time scale reset, writers closed, sound
        // played.
        OnRecordingEnd();
    }

    void OnRecordingEnd()
    {
        Time.timeScale = 1f;
        // FPSadjusted is static, so this reset affects every ScreenRecorder.
        FPSadjusted = false;
        DisposeFileStreams();
        endNotificationSource.Play();
    }

    public void StartRecording(int inSessionNumber, string dataPath)
    {
        this.enabled = true;
        setSession(inSessionNumber, dataPath);

        // Raised after the writers are open and enabled is true, so listeners such as the record
        // button read the new state.
        OnScreenRecorderEnabled();
    }

    public void StopRecording()
    {
        this.enabled = false;

        OnScreenRecorderDisabled();
    }

    /// <summary>
    /// The det and gt subfolders must exist under dataPath; the StreamWriter constructor overwrites
    /// any existing det.txt and gt.txt.
    /// </summary>
    public void setSession(int inSessionNumber, string dataPath)
    {
        folder = dataPath;
        sessionNumber = inSessionNumber;
        // Images and annotation frame numbers restart at 000001 for each session.
        frameCounter = 1;


        if (currentDetectionStreamWriter != null)
        {
            currentDetectionStreamWriter.Dispose();
        }
        if (currentGroundTruthStreamWriter != null)
        {
            currentGroundTruthStreamWriter.Dispose();
        }

        currentDetectionStreamWriter = new StreamWriter(folder + "/det/det.txt");
        currentGroundTruthStreamWriter = new StreamWriter(folder + "/gt/gt.txt");

    }

    /// <summary>
    /// These setters take text and parse it with int.Parse; non-numeric text throws FormatException
    /// and leaves the field unchanged.
    /// </summary>
    public void SetFramesPerSecond(string _FPS)
    {
        framesPerSecond = int.Parse(_FPS);
    }

    public void SetRepetitions(string _repetitions)
    {
        maxRepetitions = int.Parse(_repetitions);
    }

    public void SetSecondsToRecord(string _secondsToRecord)
    {
        secondsToRecord = int.Parse(_secondsToRecord);
    }

    public void SetRenderTextureWidth(string _renderTextureWidth)
    {
        renderTextureWidth = int.Parse(_renderTextureWidth);
    }

    public void SetRenderTextureHeight(string _renderTextureHeight)
    {
        renderTextureHeight = int.Parse(_renderTextureHeight);
    }

    /// <summary>
    /// With no session folder, images go under a screenshots folder (next to Assets in the editor),
    /// numbered from the count of matching files in its img1 folder.
    /// </summary>
    private string uniqueFilename(int width, int height)
    {
        if (folder == null || folder.Length == 0)
        {
            folder = Application.dataPath;
            if (Application.isEditor == true)
            {
                folder = Path.GetFullPath(folder + "/..");
            }
            folder += "/screenshots";

            // Create the folder with its img1 subfolder, where the images go
            System.IO.Directory.CreateDirectory(folder + "/img1");

            // For example "*.ppm" with the default format.
            var searchPattern = string.Format("*.{0}", format.ToString().ToLower());
            frameCounter = System.IO.Directory.GetFiles(folder + "/img1", searchPattern,
                System.IO.SearchOption.TopDirectoryOnly).Length;
        }


        // Six-digit zero-padded names, e.g. frame 42 as PNG gives img1/000042.png.
        var filename = string.Format("{0}/img1/{1}.{2}", folder, frameCounter.ToString("D6"), format.ToString().ToLower());
        frameCounter++;
        return filename;
    }

    /// <summary>
    /// Static, so it is shared by all instances and set back to false only in OnRecordingEnd.
    /// </summary>
    private static bool FPSadjusted = false;

    void Update()
    {

        if (hideGameObject != null)
        {
            // Hidden only while the capture camera renders, and made active again before Update
            // returns.
            hideGameObject.SetActive(false);
        }

        // Render the screenshot; the render targets are created once and reused for every frame.
        if (renderTexture == null)
        {
            rect = new Rect(0, 0, renderTextureWidth, renderTextureHeight);
            // 24-bit depth buffer; the CPU-side copy is RGB24 without mipmaps, so raw data is 3
            // bytes per pixel.
            renderTexture = new RenderTexture(renderTextureWidth, renderTextureHeight, 24);
            screenShot = new Texture2D(renderTextureWidth, renderTextureHeight, TextureFormat.RGB24, false);
        }

        activeCamera.targetTexture = renderTexture;
        activeCamera.Render();
        // ReadPixels reads from whichever render texture is active, so it must be set before the
        // read; null returns reading to the screen.
        RenderTexture.active = renderTexture;
        screenShot.ReadPixels(rect, 0, 0);
        RenderTexture.active = null; // added to avoid errors

        // set up to process as file
        var filename = uniqueFilename((int)rect.width, (int)rect.height);
        byte[] fileHeader = null;
        byte[] fileData = null;
        if (format == Format.RAW)
        {
            // RAW writes the texture bytes with no header, in the texture's bottom-up row order.
            fileData = screenShot.GetRawTextureData();
        }
        else if (format == Format.PNG)
        {
            // Encoding runs here on the main thread; only the file write happens on the worker
            // thread.
            fileData = screenShot.EncodeToPNG();
        }
        else if (format == Format.JPG)
        {
            fileData = screenShot.EncodeToJPG();
        }
        else // ppm
        {
            // create a file header for ppm formatted file
            var headerStr = string.Format("P6\n{0} {1}\n255\n", rect.width, rect.height);
            fileHeader = System.Text.Encoding.ASCII.GetBytes(headerStr);
            // Texture rows run bottom-up and PPM rows top-down, so the rows are written in reverse.
            var rawData = screenShot.GetRawTextureData();
            fileData = new byte[rawData.Length];
            // At 800 pixels wide in RGB24 a row is 2400 bytes; with 600 rows, row 0 is copied to
            // offset 1,437,600, the last slot.
            int rowLength = rawData.Length / (int)rect.height;
            for (int row = 0; row < (int)rect.height; row++)
            {
                Array.Copy(rawData, row * rowLength, fileData, fileData.Length - (row + 1) * rowLength, rowLength);
            }
        }

        // create new thread to save the image to file (only operation that can be done in a thread)
        new Thread(() =>
        {
            var file = File.Create(filename);
            if (fileHeader != null)
            {
                file.Write(fileHeader, 0, fileHeader.Length);
            }

            file.Write(fileData, 0, fileData.Length);
            file.Close();
        }).Start();


        // Annotations use frameCounter - 1, which after uniqueFilename is this image's number.
        // The boxes are projected while renderTexture is still the target, so they are in its pixels.
        gatherCurrentFrameHumanData();
        // Returns the camera to drawing on screen only after the annotations have been projected.
        activeCamera.targetTexture = null;

        if (hideGameObject != null)
        {
            hideGameObject.SetActive(true);
        }

        // Only the first frame of a session changes the time scale.
        adjustTimeScaleToDesiredFPS();

        // frameCounter - 1 is the number of images written this session: at 10 seconds and 15 fps
        // the session stops after image 150.
        if (secondsToRecord * framesPerSecond <= frameCounter - 1)
        {
            StopRecording();

            repetitionCounter++;
            if (repetitionCounter < maxRepetitions)
            {
                // StopRecording just disabled the recorder, so this toggle starts a new session in
                // a new folder.
                this.cameraManager.ToggleRecording();
            }
            else
            {
                repetitionCounter = 0;
                // SetNextCamera returns false when it wraps back to camera 0, so recording then
                // stays stopped.
                if (this.cameraManager.SetNextCamera())
                {
                    // Next camera is set so also toggle recording
                    this.cameraManager.ToggleRecording();
                }
            }
        }
    }

    void gatherCurrentFrameHumanData()
    {
        // Writers are null until setSession has run, so fallback screenshots get no annotations.
        if (currentDetectionStreamWriter == null || randomSpawner == null || currentGroundTruthStreamWriter == null)
        {
            return;
        }

        bool humanFoundInscene = false;

        // Each line holds ten values: frame, id, x, y, width, height and four -1 fields, e.g. "12,
        // 3, 140.5, 88, 40, 120, -1, -1, -1, -1"; detection lines put -1 in place of the id.
        foreach (GameObject spawnedHuman in randomSpawner.spawnedHumans)
        {
            // Each spawned human needs a child named Body with a Renderer, since the box is built
            // from that renderer's bounds.
            var renderer = getBodyRendererFromObject(spawnedHuman);
            var humanBoundingBox = GUIRectFromRenderer(renderer);

            if (isVisibleByCamera(humanBoundingBox, spawnedHuman))
            {
                humanFoundInscene = true;
                // The id comes from the Human component's own counter, assigned in its Start.
                Human human = spawnedHuman.GetComponent<Human>();
                string seperationStr = ", ";
                currentGroundTruthStreamWriter.Write((frameCounter - 1) + seperationStr);
                currentGroundTruthStreamWriter.Write(human.id + seperationStr);
                currentGroundTruthStreamWriter.Write(humanBoundingBox.x + seperationStr);
                currentGroundTruthStreamWriter.Write(humanBoundingBox.y + seperationStr);
                currentGroundTruthStreamWriter.Write(humanBoundingBox.width + seperationStr);
                currentGroundTruthStreamWriter.Write(humanBoundingBox.height + seperationStr);

                currentGroundTruthStreamWriter.Write("-1, -1, -1, -1");

                currentGroundTruthStreamWriter.Write(currentGroundTruthStreamWriter.NewLine);

                // Test writer
                currentDetectionStreamWriter.Write((frameCounter - 1) + seperationStr);
                currentDetectionStreamWriter.Write("-1" + seperationStr);
                currentDetectionStreamWriter.Write(humanBoundingBox.x + seperationStr);
                currentDetectionStreamWriter.Write(humanBoundingBox.y + seperationStr);
                currentDetectionStreamWriter.Write(humanBoundingBox.width + seperationStr);
                currentDetectionStreamWriter.Write(humanBoundingBox.height + seperationStr);

                currentDetectionStreamWriter.Write("-1, -1, -1, -1");

                currentDetectionStreamWriter.Write(currentDetectionStreamWriter.NewLine);

            }
        }

        // A frame with no visible human still gets one line: its frame number followed by nine -1
        // fields.
        if (!humanFoundInscene)
        {
            string seperationStr = ", ";
            currentGroundTruthStreamWriter.Write((frameCounter -1) + seperationStr);
            currentGroundTruthStreamWriter.Write("-1, -1, -1, -1, -1, -1, -1, -1, -1" );
            currentGroundTruthStreamWriter.Write(currentGroundTruthStreamWriter.NewLine);

            // Test writer
            currentDetectionStreamWriter.Write((frameCounter - 1) + seperationStr);
            currentDetectionStreamWriter.Write("-1, -1, -1, -1, -1, -1, -1, -1, -1");
            currentDetectionStreamWriter.Write(currentGroundTruthStreamWriter.NewLine);
            
        }
    }

    /// <summary>
    /// Visible means the box's top-left lies within the recorded image and nothing outside the
    /// Human layer blocks a line from the camera to the human's origin.
    /// </summary>
    private bool isVisibleByCamera(Rect humanBoundingBox, GameObject spawnedHuman)
    {
        if (humanBoundingBox.x < 0 || humanBoundingBox.x > rect.width)
        {
            return false;
        }
        if (humanBoundingBox.y < 0 || humanBoundingBox.y > rect.height)
        {
            return false;
        }

        int mask = LayerMask.GetMask("Human");
        var invertMask = ~mask;
        // Every layer except Human is tested, so humans never hide each other; the line ends at
        // the human's transform position.
        if (Physics.Linecast(this.activeCamera.transform.position, spawnedHuman.transform.position, invertMask))
        {
            return false;
        }

        return true;
    }

    private Renderer getBodyRendererFromObject(GameObject obj)
    {
        // The search includes obj itself, and the first transform named Body in hierarchy order is
        // used.
        var gameObjectTransforms = obj.GetComponentsInChildren<Transform>();
        foreach (Transform transform in gameObjectTransforms)
        {
            if (transform.name == "Body")
            {
                return transform.GetComponent<Renderer>();
            }
        }
        return null;
    }


    /// <summary>
    /// All eight corners of the world-space bounds are projected and their extremes taken, so the
    /// box encloses the projected bounds rather than the mesh outline.
    /// </summary>
    private Rect GUIRectFromRenderer(Renderer renderer)
    {
        var center = renderer.bounds.center;
        var extents = renderer.bounds.extents;

        Vector2[] extentPoints = 
        {
           WorldToGUIPoint(new Vector3(center.x-extents.x, center.y-extents.y, center.z-extents.z)),
           WorldToGUIPoint(new Vector3(center.x+extents.x, center.y-extents.y, center.z-extents.z)),
           WorldToGUIPoint(new Vector3(center.x-extents.x, center.y-extents.y, center.z+extents.z)),
           WorldToGUIPoint(new Vector3(center.x+extents.x, center.y-extents.y, center.z+extents.z)),
           WorldToGUIPoint(new Vector3(center.x-extents.x, center.y+extents.y, center.z-extents.z)),
           WorldToGUIPoint(new Vector3(center.x+extents.x, center.y+extents.y, center.z-extents.z)),
           WorldToGUIPoint(new Vector3(center.x-extents.x, center.y+extents.y, center.z+extents.z)),
           WorldToGUIPoint(new Vector3(center.x+extents.x, center.y+extents.y, center.z+extents.z))
        };

        var min = extentPoints[0];
        var max = extentPoints[0];
        foreach (var v in extentPoints)
        {
            min = Vector2.Min(min, v);
            max = Vector2.Max(max, v);
        }

        // Position and size are in image pixels, with y measured down from the top.
        return new Rect(min.x, min.y, max.x - min.x, max.y - min.y);
    }

    // Screen space has its origin at the bottom, GUI space at the top, so the y axis is inverted.
    // The point is projected through activeCamera into the pixels of the recorded image.
    private Vector2 WorldToGUIPoint(Vector3 world)
    {
        var point = (Vector2)activeCamera.WorldToScreenPoint(world);
        // e.g. in a 600-pixel-high image, screen y 100 becomes GUI y 500.
        point.y = rect.height - point.y;
        return point;
    }

    private void adjustTimeScaleToDesiredFPS()
    {
        // we need to adjust the timeScale only once per session, as each end resets it!
        if (!FPSadjusted)
        {
            // Example: at 15 fps a frame should cover 0.0667 s; with a measured delta of 0.02 s
            // the scale becomes 3.33 times 0.25, about 0.83. Only one frame's delta is sampled.
            float secondsPerFrame = (1f / framesPerSecond);
            Time.timeScale = (secondsPerFrame / Time.deltaTime) * .25f;
            FPSadjusted = true;
        }
    }

    /// <summary>
    /// Dispose flushes pending text; the fields keep the disposed writers, and setSession disposes
    /// them again before opening new ones.
    /// </summary>
    private void DisposeFileStreams()
    {
        if (currentGroundTruthStreamWriter != null)
        {
            currentGroundTruthStreamWriter.Dispose();
        }
        if (currentDetectionStreamWriter != null)
        {
            currentDetectionStreamWriter.Dispose();
        }
    }
}
