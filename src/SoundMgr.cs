/*
 * Plays game sound effects through one static instance that Awake assigns, which callers reach as
 * SoundMgr.i. Every method returns without sound when GameMgr.i.soundActive is false. Interface,
 * decoration and item clips play through this object's AudioSource at volume 0.8, while creature
 * and fight clips play at a given world position instead. Null clips are skipped.
 */
using UnityEngine;

public class SoundMgr : MonoBehaviour
{
    public static SoundMgr i;

    AudioSource audioSource;

    public AudioClip error;

    public AudioClip levelUp;

    public CreatureSoundCollection[] creatureSounds;

    public AudioClip[] decoUse;

    public AudioClip[] itemUse;

    public AudioClip inventoryPutIn;

    public AudioClip inventoryDrop;

    public AudioClip cardDrop;

    public AudioClip[] fightMiss;

    public AudioClip[] fightNoDamage;

    void Awake()
    {
        i = this;

        // Caches the AudioSource attached to this GameObject once, for the one-shot methods.
        audioSource = audio;
    }

    public void Play(AudioClip ac)
    {
        if (!GameMgr.i.soundActive)
            return;

        if (ac != null)
            audioSource.PlayOneShot(ac, 0.8f);
    }

    public void Play_Error()
    {
        if (!GameMgr.i.soundActive)
            return;

        if (error != null)
            audioSource.PlayOneShot(error, 0.8f);
    }

    public void Play_CreatureWalk(int i, Vector3 pos)
    {
        if (!GameMgr.i.soundActive)
            return;

        // An index outside creatureSounds plays nothing instead of throwing.
        if (i < 0 || i >= creatureSounds.Length)
            return;

        if (creatureSounds[i].walk == null)
            return;

        // PlayClipAtPoint plays from pos in the world, not from this object's AudioSource.
        AudioSource.PlayClipAtPoint(creatureSounds[i].walk, pos, 1f);
    }

    public void Play_CreatureHit(int i, Vector3 pos)
    {
        if (!GameMgr.i.soundActive)
            return;

        if (i < 0 || i >= creatureSounds.Length)
            return;

        // A creature with no hit clips stays silent.
        if (creatureSounds[i].hit.Length == 0)
            return;

        // Integer Random.Range excludes its upper bound, so with three hit clips r is 0, 1 or 2.
        int r = Random.Range(0, creatureSounds[i].hit.Length);

        if (creatureSounds[i].hit[r] != null)
            AudioSource.PlayClipAtPoint(creatureSounds[i].hit[r], pos, 0.65f);
    }

    public void Play_DecorationUse(int i)
    {
        if (!GameMgr.i.soundActive)
            return;

        if (i < 0 || i >= decoUse.Length)
            return;

        if(decoUse[i] != null)
            audioSource.PlayOneShot(decoUse[i], 0.8f);
    }

    public void Play_ItemUse(int i)
    {
        if (!GameMgr.i.soundActive)
            return;

        if (i < 0 || i >= itemUse.Length)
            return;

        if (itemUse[i] != null)
            audioSource.PlayOneShot(itemUse[i], 0.8f);
    }

    public void Play_FightMiss(Vector3 pos)
    {
        if (!GameMgr.i.soundActive)
            return;

        int r = Random.Range(0, fightMiss.Length);

        // Fight sounds play at half volume, quieter than the 0.65 used for creature hits.
        if (fightMiss[r] != null)
            AudioSource.PlayClipAtPoint(fightMiss[r], pos, 0.50f);
    }

    public void Play_FightNoDamage(Vector3 pos)
    {
        if (!GameMgr.i.soundActive)
            return;

        int r = Random.Range(0, fightNoDamage.Length);

        if (fightNoDamage[r] != null)
            AudioSource.PlayClipAtPoint(fightNoDamage[r], pos, 0.50f);
    }
}
