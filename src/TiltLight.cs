/*
 * Tilts this object to follow the device's accelerometer. Each axis of the raw reading is smoothed
 * with SmoothDamp, and the smoothed vector is rotated by the inverse of a calibration rotation so
 * that the pose at calibration reads as level. After a pause the calibration slowly drifts toward
 * the current pose. The resulting angles are limited to eularLimit.w degrees around the rotation
 * in eularTween.
 */
using UnityEngine;

public class TiltLight : MonoBehaviour
{
    /// <summary>
    /// Seconds before recalibration starts; reset on regaining focus.
    /// </summary>
    private float CalibrationPause = 2.0f;
    private Quaternion CalibrationQuat;

    public float recalibrateTime = 10.0f;
    public float smoothTime = 3.0f;
    public float strength = 1.0f;
    private Vector3 _InputDir;
    private Vector3 _smoothedAccel;

    public Vector4 eularTween = Vector4.zero;
    public Vector4 eularLimit = Vector4.zero;

    private float smoothXVelocity;
    private float smoothYVelocity;
    private float smoothZVelocity;


    void Start()
    {
        CalibrateAccelerometer();
    }

    void OnApplicationFocus(bool focusStatus)
    {
        if (focusStatus == true)
        {
            CalibrationPause = 2.0f;
        }
    }

    void CalibrateAccelerometer()
    {
        _smoothedAccel = Input.acceleration.normalized;
        // Gravity along (0,0,-1) means the device lies flat face up, so that pose gives an
        // identity calibration.
        CalibrationQuat = Quaternion.FromToRotation(new Vector3(0, 0, -1.0f), _smoothedAccel);
    }

    private Vector3 GetAccelerometer()
    {
        Matrix4x4 localToWorld = Matrix4x4.TRS(Vector3.zero, CalibrationQuat, new Vector3(1, 1, 1));
        localToWorld = localToWorld.inverse;
        Vector3 _calibrated = localToWorld.MultiplyVector(_smoothedAccel);

        //flip x and y to match agains gravity
        _calibrated.x = _calibrated.x * -1;
        _calibrated.y = _calibrated.y * -1;

        return _calibrated;
    }

    void Update()
    {
        // Reads last frame's smoothed vector, since smoothing happens just below.
        Vector3 up = GetAccelerometer();

        float dt = Time.deltaTime;

        // Perform Simple low pass filter
        _smoothedAccel.x = Mathf.SmoothDamp(_smoothedAccel.x, Input.acceleration.x, ref smoothXVelocity, smoothTime, 10000, dt);
        _smoothedAccel.y = Mathf.SmoothDamp(_smoothedAccel.y, Input.acceleration.y, ref smoothYVelocity, smoothTime, 10000, dt);
        _smoothedAccel.z = Mathf.SmoothDamp(_smoothedAccel.z, Input.acceleration.z, ref smoothZVelocity, smoothTime, 10000, dt);

        // Drift is off while the pause runs. The pause falls by 1/60 per frame, not by dt, so 2.0
        // lasts 120 frames. The default recalibrateTime of 10 gives a lerp step of 1/600 per
        // frame.
        float factor = (CalibrationPause > 0.0f ? 0 : 1);
        CalibrationPause -= (1.0f / 60.0f);

        // Recalibrate
        CalibrationQuat = Quaternion.Lerp(CalibrationQuat, Quaternion.FromToRotation(new Vector3(0, 0, -1.0f), _smoothedAccel), factor * (1.0f / (recalibrateTime * 60.0f)));

        // Calculate
        _InputDir = Quaternion.Euler(new Vector3(up.y * strength * 100, 0, -up.x * strength * 100)).eulerAngles;
        // Maps angles from 0..360 to -180..180, so 350 becomes -10.
        _InputDir = new Vector3(Mathf.DeltaAngle(0, _InputDir.x), Mathf.DeltaAngle(0, _InputDir.y), Mathf.DeltaAngle(0, _InputDir.z));
        _InputDir *= Quaternion.FromToRotation(new Vector3(0, 0, -1.0f), _smoothedAccel).eulerAngles.y/360.0f;

        Quaternion tweenRotation;
        tweenRotation = Quaternion.Euler(eularTween);

        // Clamp
        Vector3 eulerAngles = _InputDir;

        // Only the w component of eularLimit is used, as a maximum angle in degrees.
        float limitAngle = eularLimit.w;

        // Moves from the tween rotation toward the input rotation by at most limitAngle degrees,
        // so a limit of 0 leaves exactly the tween rotation.
        eulerAngles = Quaternion.RotateTowards(tweenRotation, Quaternion.Euler(eulerAngles), limitAngle).eulerAngles;

        gameObject.transform.rotation = Quaternion.Euler(eulerAngles);
    }
}
