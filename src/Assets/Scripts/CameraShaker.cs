/*
 * Shakes the camera around the position it has when the shake begins: nrShakes times it moves out
 * by distance in a random direction and back, with totalDuration split evenly among the shakes.
 * StartShake first calls StopShake, which ends any running shake and returns the camera to its
 * start position.
 */
using UnityEngine;
using System.Collections;
using System;

public class CameraShaker : MonoBehaviour {
    public float totalDuration;
    public float nrShakes;
    public float distance;

    private Vector3 startPos;
    private bool positionNeedsResetting;
    private Transform tr;

    void Start() {
        tr = GetComponent<Camera>().GetComponent<Transform>();
    }

    public void StartShake() {
        StopShake();
        StartCoroutine(Shake());
    }

    public void StopShake() {
        StopAllCoroutines();
        if (positionNeedsResetting) {
            tr.position = startPos;
            positionNeedsResetting = false;
        }
        
    }

    IEnumerator Shake() {
        System.Random rnd = new System.Random(Globals.GetRndSeed());
        // With totalDuration 1 and nrShakes 4, each shake lasts 0.25 s: 0.125 s out and 0.125 s
        // back.
        float shakeDuration = totalDuration / nrShakes;

        startPos = tr.position;
        positionNeedsResetting = true;
        for (int idx = 0; idx < nrShakes; idx++) {
            float angle = 360f * (float)rnd.NextDouble();
            // Rotating the up vector about Z gives a unit direction in the XY plane.
            Vector3 dir = Quaternion.Euler(0, 0, angle) * new Vector3(0, 1, 0);
            Vector3 targetPos = startPos + dir * distance;

            float halfShakeDuration = shakeDuration / 2;

            float durationSoFar = 0.0f;
            while (durationSoFar < halfShakeDuration) {
                // factor rises from 0 toward 1 with frame time and can stop short of 1, so the
                // camera may not reach targetPos exactly; the final line restores startPos.
                float factor = durationSoFar / halfShakeDuration;
                Vector3 newPos = startPos + (targetPos - startPos) * factor;
                tr.position = newPos;

                durationSoFar += Time.deltaTime;
                yield return null;
            }

            durationSoFar = 0.0f;
            while (durationSoFar < halfShakeDuration) {
                float factor = durationSoFar / halfShakeDuration;
                Vector3 newPos = targetPos + (startPos - targetPos) * factor;
                tr.position = newPos;

                durationSoFar += Time.deltaTime;
                yield return null;
            }
        }

        tr.position = startPos;
        positionNeedsResetting = false;

        yield return null;
    }
}
