/*
 * Drives a house's window lighting from the weather. Start caches each renderer's material, starts
 * the multiplier at 1 by day or 0 at night, and starts refresh. refresh eases the multiplier
 * toward that target. Each pass calls updateValues, which pushes the sun colour scaled by the
 * multiplier into the lights, the glow particles and the material emission. While fading it runs
 * every frame; once settled it runs once a second.
 */
using Logic.Farm.Buildings;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class HouseWindowFX : MonoBehaviour
{
    public Renderer[] Meshes;
    public ParticleSystem Glow;
    public Light[] Lights;
    [Range(0.0f, 1.5f)]
    public float EmissionMultiplier = 1.3f;
    [Range(0.0f, 180f)]
    public float ExtraRotation;

    private List<Material> materialList;
    private int emissionHash;
    private float multiplier = 1.0f;

    private HouseBuilding building;

    private void Start()
    {
        // Without a weather instance nothing is set up and refresh never starts, so the component
        // stays inert.
        if (WeatherScript.Instance == null)
            return;

        emissionHash = Shader.PropertyToID("_EmissionColor");

        // precache material list
        materialList = new List<Material>(Meshes.Length);
        foreach (var mesh in Meshes)
            materialList.Add(mesh.material);

        // Starts at the settled value, so there is no fade when the window first appears.
        multiplier = WeatherScript.Instance.IsNight ? 0 : 1;

        var baseFurnitureView = GetComponentInParent<BaseFurnitureView>();
        if (baseFurnitureView != null && baseFurnitureView.BaseFurniture != null)
            building = baseFurnitureView.BaseFurniture.HouseData.Building;

        updateValues();
        StartCoroutine(refresh());
    }

    private void updateValues()
    {
        if (WeatherScript.Instance == null)
            return;

        var multipliedColor = WeatherScript.Instance.SunColorOutside * multiplier;
        multipliedColor.a = multiplier;

        float rotation;
        if (building != null)
            rotation = building.Rotation * 90 + ExtraRotation;
        else
            rotation = ExtraRotation;
        // Sweeps a direction 180 degrees over the day: with rotation 90 (building rotation 1, no
        // extra), DayProgress 0 turns Vector3.right by 90 degrees and DayProgress 1 by -90 degrees
        // about the up axis.
        var vector = Quaternion.AngleAxis(Mathf.Lerp(rotation, rotation - 180f, WeatherScript.Instance.DayProgress), Vector3.up) * Vector3.right;
        // Spot lights are scaled by how much the window faces that direction; facing away clamps
        // to 0.
        var v = Mathf.Clamp01(Vector3.Dot(vector, transform.forward));
        var sunColor = multipliedColor * new Color(v, v, v, 1);
        foreach (var light in Lights)
        {
            if (light.type == LightType.Spot)
                light.color = sunColor;
            else
                light.color = multipliedColor;
        }
        if (Glow != null)
        {
            var color = multipliedColor;
            // Glow alpha runs from 0 to 0.2 with the multiplier, so a fade at 0.5 gives 0.1.
            color.a = Mathf.Lerp(0f, 0.2f, multiplier);
            var main = Glow.main;
            main.startColor = color;
        }
        // update emission
        foreach (var material in materialList)
            material.SetColor(emissionHash, multipliedColor * EmissionMultiplier);
    }

    private IEnumerator refresh()
    {
        // A random delay of up to half a second staggers windows that start on the same frame.
        yield return new WaitForSeconds(Mathf.Lerp(0f, 0.5f, UnityEngine.Random.value));

        while (true)
        {
            float targetMultiplier = WeatherScript.Instance.IsNight ? 0 : 1;
            // Within 1/60 of the target the value snaps to it. Otherwise it moves a deltaTime
            // fraction of the remaining gap each frame.
            var wait = Mathf.Abs(targetMultiplier - multiplier) < 1f / 60f;

            if (wait)
                multiplier = targetMultiplier;
            else
                multiplier = Mathf.Lerp(multiplier, targetMultiplier, Time.deltaTime);

            updateValues();

            if (wait)
                yield return new WaitForSeconds(1f);
            else
                yield return null;
        }
    }
}
