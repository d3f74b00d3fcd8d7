using UnityEngine;
using System.Collections;

/// <summary>
/// Finishes any requested movie at once and calls back without playing anything.
/// </summary>
public class MoviePlayer : MonoBehaviour
{
    static MoviePlayer  _this;
    public static MoviePlayer Instance { get{ return _this; } }
    public static bool IsPlaying{ get; set; }


    private void Awake()
    {
        _this = this;
        useGUILayout = false;

        // Makes sure an AudioSource exists on the object.
        if(audio == null){
            gameObject.AddComponent<AudioSource>();
        }
    }

    public void Play(string name, EB.Action onComplete)
    {
        enabled = true;
        // Set before StartCoroutine, which runs DoPlay up to its first yield and so clears it
        // once the callback has run.
        IsPlaying = true;

        StartCoroutine(
            DoPlay(name, ()=>
            {
                if(onComplete != null){
                    onComplete();
                }
            })
        );
    }

    IEnumerator DoPlay(string name, EB.Action onComplete)
    {
        IsPlaying = false;
        onComplete();
        yield break;
    }

}
