// The letter editor's body field.
export { insertAtCaret, apply, bind, wrapSelection } from './caret.js';
