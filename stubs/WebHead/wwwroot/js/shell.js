// Part of the web head stand-in (stubs/WebHead): the host page's shell script, the UI's own.
export * from '/_content/EvtaRel.UI/shell.js';
