// Stand-in for the vendor's CTI page (stubs/VendorServer): the functions the app calls through
// ExecuteScriptAsync, and the messages the page posts to the app through window.chrome.webview.
function post(message) {
    const json = JSON.stringify(message);
    if (window.chrome && window.chrome.webview) {
        window.chrome.webview.postMessage(json);
    }
    show('sent', json);
}

function show(id, text) {
    const element = document.getElementById(id);
    if (element) {
        element.textContent = text;
    }
}

function extension() {
    return localStorage.getItem('extension');
}

function loggedIn() {
    return extension() !== null;
}

// Called by the app after each navigation; the answer goes back as a "getUserInfos" message.
function getUserInfos() {
    post({
        Event: 'getUserInfos',
        Object: {
            Success: loggedIn(),
            UserData: loggedIn() ? { Extension: extension(), PhysicalPhone: false, Version: '20.0.1072.0' } : null
        }
    });
}

// Called by the app for an incoming call.
function callEvent(number) {
    show('incoming', number);
}

// Called by the app with the JSON result of a request.
function AppsEventResult(json) {
    show('result', json);
}

let callId = 0;

// A makeCall, answerCall, disconnectCall or shortcut request, with its object.
function request(event, objectName, object) {
    const message = { Event: event, CtiEvent: event, CtiCallId: String(++callId) };
    message[objectName] = object;
    post(message);
}
