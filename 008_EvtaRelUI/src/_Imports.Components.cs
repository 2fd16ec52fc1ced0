// Global usings for the UI project
// These using statements make the project's shared components available in all components
// without requiring explicit using directives at the top of each file

global using EvtaRel.UI.Components;
