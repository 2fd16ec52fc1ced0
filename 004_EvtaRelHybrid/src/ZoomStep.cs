namespace EvtaRel.Hybrid;

/// <summary>A step of the zoom keys.</summary>
internal enum ZoomStep { In, Out, Reset }
