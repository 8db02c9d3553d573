/*
 * Keeps a UI button's label in step with the recording state, refreshing it on each click and
 * whenever the recorder raises its enabled or disabled event.
 */
using UnityEngine;
using UnityEngine.UI;

public class RecordButton : MonoBehaviour
{
    public CameraManager _cameraManager;
    public ScreenRecorder _screenRecorder;
    private Text _recordButtonText;

    // Start is called before the first frame update
    void Start()
    {
        var button = GetComponent<Button>();
        // This listener only refreshes the label.
        button.onClick.AddListener(UpdateRecordButtonText);

        _recordButtonText = button.GetComponentInChildren<Text>();

        _screenRecorder.OnScreenRecorderEnabled += UpdateRecordButtonText;
        _screenRecorder.OnScreenRecorderDisabled += UpdateRecordButtonText;
    }

    private void UpdateRecordButtonText()
    {
        // IsRecording reports the recorder's enabled flag, so the label follows that flag.
        if (_cameraManager.IsRecording() == true)
        {
            _recordButtonText.text = "Stop recording";
        }
        else
        {
            _recordButtonText.text = "Record";
        }
    }
}
