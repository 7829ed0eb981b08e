/*
 * Shows three frame rate figures four times a second, using unscaled time so that slow motion or a
 * pause does not change them. Each frame, the instant rate 1/unscaledDeltaTime goes into a 60-slot
 * ring buffer. On each display tick, the code shows the rate since the last tick, plus the mean
 * and the minimum of the buffer.
 */
using UnityEngine;
using UnityEngine.UI;

public class FpsCounter : MonoBehaviour
{
    [SerializeField]
    private Text _currentFpsText;
    [SerializeField]
    private Text _averageFpsText;
    [SerializeField]
    private Text _minFpsText;


    private const float Frequency = 0.25f;

    private const int FrameRange = 60;
 
    private float _lastCountTime;
 
    private float _nextCountTime;
 
    private int _frames;

    private float[] _fpsBuffer;
    private int _fpsBufferIndex;

    private float _minFps;
    private float _avgFps;

    void Start ()
    {
        _lastCountTime = Time.unscaledTime;
        // The first display comes on the first Update; later ones come every Frequency seconds
        // after that.
        _nextCountTime = Time.unscaledTime;
        _frames = Time.frameCount;

        InitializeBuffer();
    }

    void Update ()
    {
        UpdateBuffer();
 
        if (Time.unscaledTime < _nextCountTime)
        {
            return;
        }

        CalculateFps();

        // The rate over the last interval. For example, 15 frames in 0.25 s gives 60.0.
        var averageFps = (Time.frameCount - _frames) / (Time.unscaledTime - _lastCountTime);

        Display(_currentFpsText, averageFps);
        Display(_averageFpsText, _avgFps); 
        Display(_minFpsText, _minFps);

        _lastCountTime = Time.unscaledTime;
        // Moves the schedule forward by a fixed step instead of from now. After a long stall, the
        // display updates on several frames in a row until the schedule catches up.
        _nextCountTime += Frequency;
        _frames = Time.frameCount;
    }

    private void InitializeBuffer()
    {
        // The slots start at zero, so during the first 60 frames the minimum shows 0 and the
        // average is too low.
        _fpsBuffer = new float[FrameRange];
        _fpsBufferIndex = 0;
    }
 
    private void UpdateBuffer()
    {
        _fpsBuffer[_fpsBufferIndex++] = 1f / Time.unscaledDeltaTime;
        if (_fpsBufferIndex >= FrameRange)
        {
            _fpsBufferIndex = 0;
        }
    }

    private int _index;
    private float _sum, _lowest, _tempFps;

    private void CalculateFps()
    {
        _sum = 0f;
        // Starts high so the first value in the buffer becomes the minimum.
        _lowest = int.MaxValue;
        _index = 0;
        while (_index < FrameRange)
        {
            _tempFps = _fpsBuffer[_index];
            _sum += _tempFps;
            if (_tempFps < _lowest)
            {
                _lowest = _tempFps;
            }

            ++_index;
        } 

        _avgFps = _sum / FrameRange;
        _minFps = _lowest;
    }

    private void Display(Text label, float fps)
    {
        label.text = fps.ToString("F1");
    }
}
