/*
 * Declares callback signatures for log messages and for 2D emitter and particle notifications.
 */
using System;



public delegate void LogEvent(string msg, Ward.LogType Type);

internal delegate void Emitter2DEvent(Emitter2D e);
internal delegate void Particle2DEvent(Particle2D p);
