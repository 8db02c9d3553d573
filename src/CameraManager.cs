/*
 * Switches between the cameras found under this object so one renders at a time, and starts or
 * stops the ScreenRecorder on the same object. Starting a recording first creates a new numbered
 * session folder with gt, det and img1 subfolders under a Data folder in the working directory,
 * then passes its number and full path to the recorder. The recorder's enabled flag is the
 * recording state: IsRecording reads it, ToggleRecording branches on it, and SetActiveCamera
 * clears it. Start must run before the other members, since it fills the camera array and the
 * recorder reference.
 */
using UnityEngine;
using System.IO;
using System.Text.RegularExpressions;
using System.Collections.Generic;

public class CameraManager : MonoBehaviour {

    /// <summary>
    /// Filled by GetComponentsInChildren, so the order is the hierarchy order, and a camera on this
    /// object itself is included.
    /// </summary>
    private Camera[] _gameCameras;
    private ScreenRecorder _screenRecorder;
    /// <summary>
    /// Holds whatever index was last passed to SetActiveCamera.
    /// </summary>
    private int _currentCameraIndex;

    /// <summary>
    /// Both are refilled by GetSessionNumberAndDataPath each time a recording starts.
    /// </summary>
    private int _sessionNumber;
    private string _sessionDataPath;

	// Use this for initialization
	void Start () {
        _gameCameras = GetComponentsInChildren<Camera>();
        _screenRecorder = GetComponent<ScreenRecorder>();
        // Disabled here so the recorder's Update captures nothing until a recording is started.
        _screenRecorder.enabled = false;
        SetActiveCamera(0);
    }

    public bool IsRecording()
    {
        return _screenRecorder.enabled;
    }

    public void ToggleRecording()
    {   
        // A disabled recorder means no recording, so every start gets a fresh session folder
        // rather than reusing the previous one.
        if (!_screenRecorder.enabled)
        {
            GetSessionNumberAndDataPath(out _sessionNumber, out _sessionDataPath);
            _screenRecorder.StartRecording(_sessionNumber, _sessionDataPath);
        }
        else
        {
            _screenRecorder.StopRecording();
        }
    }

    public void SetActiveCamera(int cameraNumber)
    {
        _currentCameraIndex = cameraNumber;
        // An index past the end leaves the cameras as they were, though it has already been stored
        // above.
        if (cameraNumber <= _gameCameras.Length -1)
        {
            foreach (Camera cam in _gameCameras)
            {
                cam.enabled = false;
            }
            _gameCameras[cameraNumber].enabled = true;
            // The recorder renders from this camera, and disabling it here stops frame capture on
            // any camera switch; setting enabled directly raises none of the recorder's events.
            _screenRecorder.activeCamera = _gameCameras[cameraNumber];
            _screenRecorder.enabled = false;
        }  
    }

    public int GetNumberOfCameras()
    {
        return _gameCameras.Length;
    }

    public int GetCurrentCameraIndex()
    {
        return _currentCameraIndex;
    }

    /// <summary>
    /// Returns false on wraparound: with 3 cameras at index 2, index 3 fails the test, so camera 0
    /// is activated and false is returned. ScreenRecorder uses that false to stop recording after
    /// the last camera.
    /// </summary>
    public bool SetNextCamera()
    {
        int index = _currentCameraIndex + 1;

        if (index <= (GetNumberOfCameras() - 1))
        {
            SetActiveCamera(index);
            return true;
        }
        else
        {
            SetActiveCamera(0);
            return false;
        }
    }

    /// <summary>
    /// The new number is one more than the highest number found among existing subfolder names, or
    /// 0 when there are none: with session_0 and session_3 present, session_4 is created.
    /// </summary>
    private void GetSessionNumberAndDataPath(out int sessionNumber, out string sessionDataPath)
    {
        // Resolved against the process's current working directory, not the project's asset
        // folder.
        string path = Path.GetFullPath(Directory.GetCurrentDirectory() + "/Data/");
        if (!Directory.Exists(path))
        {
            Directory.CreateDirectory(path);
        }
        string[] directories = Directory.GetDirectories(path);

        if (directories.Length == 0)
        {
            sessionNumber = 0;
            // The created folder's full path is what ScreenRecorder appends /det/det.txt and
            // /gt/gt.txt to, so gt and det must exist before recording starts.
            sessionDataPath = Directory.CreateDirectory(path + string.Format("session_{0}", sessionNumber)).FullName;
            Directory.CreateDirectory(path + string.Format("session_{0}/gt", sessionNumber));
            Directory.CreateDirectory(path + string.Format("session_{0}/det", sessionNumber));
            Directory.CreateDirectory(path + string.Format("session_{0}/img1", sessionNumber));
            return;
        }
        else if (directories.Length > 0)
        {
            List<int> sessionNumbers = new List<int>();
            string subPattern = "[0-9]+";
            Regex numberRegex = new Regex(subPattern);
            foreach (string directoryName in directories)
            {
                // The first run of digits in the folder's own name counts, e.g.
                // "C:/Sim2/Data/session_12" gives 12.
                Match m = numberRegex.Match(Path.GetFileName(directoryName));
                if (m.Success)
                {
                    int number;
                    // The TryParse result is not checked, so a digit run too large for int adds 0
                    // to the list.
                    int.TryParse(m.Value, out number);
                    sessionNumbers.Add(number);
                }
            }

            // Subfolders whose names contain no digits contribute nothing to this maximum.
            sessionNumber = Mathf.Max(sessionNumbers.ToArray()) + 1;
            sessionDataPath = Directory.CreateDirectory(path + string.Format("session_{0}", sessionNumber)).FullName;
            Directory.CreateDirectory(path + string.Format("session_{0}/gt", sessionNumber));
            Directory.CreateDirectory(path + string.Format("session_{0}/det", sessionNumber));
            Directory.CreateDirectory(path + string.Format("session_{0}/img1", sessionNumber));
            return;
        }
        else
        {
            // Break
            Debug.Break();
            sessionNumber = 0;
            sessionDataPath = "sds";
        }

    }
}
