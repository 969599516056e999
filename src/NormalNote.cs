/*
 * Implements the single-tap note, which on a successful catch shrinks itself, hands its score zone
 * to the score emitter and later resets itself through Drop.
 */
using UnityEngine;

public class NormalNote : Note
{
    public override bool Use(int path)
    {
        return base.Use(path);
    }

    public override bool Drop()
    {
        if (!base.Drop())
        {
            return false;
        }
        return true;
    }

    public override bool Catch()
    {
        if (!base.Catch())
        {
            return false;
        }

        noteAnimation.Blend(scaleDown);
        // Calls Drop by name once the shrink clip ends, which resets the note and returns it to
        // the pool.
        Invoke(cleanObjectMethodName, noteAnimation[scaleDown].length);

        scoreEmitterInstance.ReleaseSingleScore(this, parentTransform.position, scoreZone);
        scoreEmitterInstance.RemoveSingleScore(this);

        // In bot mode this ends the simulated press that Note.Perfect started on the same path.
        if (Piano.noteEmitterInstance.enableBot)
        {
            pianoInstance.Piano_Action(InputPhase.InputEnded, path);
        }
        return true;
    }

    public override void Release()
    {
    }

    public override void EnterKey_PreGood()
    {
        base.EnterKey_PreGood();
    }

    public override void ExitKey()
    {
        base.ExitKey();
    }
}
