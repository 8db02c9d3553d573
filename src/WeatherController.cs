/*
 * Lets UI controls switch weather particle effects on or off and set how much they emit. Start
 * indexes each weather object's child legacy emitters and ParticleSystems under its lowercased
 * name. ToggleWeather then looks up a string, and ChangeWeatherIntensity looks up the slider's own
 * name. Before Start runs, or for an unknown name, neither does anything.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

public class WeatherController : MonoBehaviour {
	public GameObject[] weatherParticles;
	private Dictionary<string, ParticleEmitter[]> weatherParticleEmmiters = new Dictionary<string, ParticleEmitter[]>();
    private Dictionary<string, ParticleSystem[]> weatherParticleSystems = new Dictionary<string, ParticleSystem[]>();
	
	// Use this for initialization
	void Start () {
		foreach (GameObject g in weatherParticles) {
            // Lowercased keys make lookups case-insensitive, so two objects whose names differ
            // only by case make Add throw.
            string key = g.name.ToLower();
			weatherParticleEmmiters.Add(key, g.GetComponentsInChildren<ParticleEmitter>());
            weatherParticleSystems.Add(key, g.GetComponentsInChildren<ParticleSystem>());
		}
	}

    public void ToggleWeather(string weatherName) {
		string key = weatherName.ToLower();
        if (weatherParticleEmmiters.ContainsKey(key)) {
            foreach (ParticleEmitter p in weatherParticleEmmiters[key]) {
                // Each emitter flips on its own state, so mixed states stay mixed.
                p.emit = !p.emit;
            }
        }
        if (weatherParticleSystems.ContainsKey(key))
        {
            foreach (ParticleSystem p in weatherParticleSystems[key])
            {
                if (p.isPlaying)
                {
                    p.Stop();
                }
                else
                {
                    p.Play();
                }
            }
        }
	}
	
	public void ChangeWeatherIntensity(Slider slider) {
		string key = slider.name.ToLower();
		if (weatherParticleEmmiters.ContainsKey(key)) {
			foreach (ParticleEmitter p in weatherParticleEmmiters[key]) {
				// Setting min and max alike fixes the rate: a slider at 50 makes both 50.
				p.minEmission = slider.value;
				p.maxEmission = slider.value;
			}
		}
		if (weatherParticleSystems.ContainsKey(key)) {
            foreach (ParticleSystem p in weatherParticleSystems[key]) {
                p.emissionRate = slider.value;
            }
		}
	}
	
}
