using System;

namespace SELTAVEL
{
    /// <summary>An action that pauses the game at a set time: it calls onStart when it begins and onFinish when the game may go on.</summary>
    public delegate void PauseAction(Action onStart, Action onFinish);
}
