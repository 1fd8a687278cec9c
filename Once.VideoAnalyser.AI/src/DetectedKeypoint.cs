/*
 * Links a detected image position and visibility to a template point by index.
 */
namespace Once.VideoAnalyser.AI;

public readonly record struct DetectedKeypoint(int TemplateIndex, float X, float Y, float Visibility);
