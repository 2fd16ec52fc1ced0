// The shell module the rail imports as ./js/shell.js, relative to this host page: the UI's own.
export * from "../_content/EvtaRel.UI/shell.js";
