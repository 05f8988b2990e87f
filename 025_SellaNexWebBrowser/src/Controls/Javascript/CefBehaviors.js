// Injected by CefSharpEngine into each main frame as it starts loading. Tells the host object
// cefBehaviorHandler (CefSharpBehaviorHandler) when the page scrolls, when the focus enters or leaves a
// field (so the on-screen keyboard shows or hides), and when a link that would open a new window is
// clicked: that link opens no window and is reported instead.
(function () {
    if (typeof cefBehaviorHandler === 'undefined' || window.cefBehaviorsInjected) {
        return;
    }
    window.cefBehaviorsInjected = true;

    // The handler compares the tag name in lower case ("input", "textarea") and the input type
    // ("checkbox").
    function targetType(e) {
        return e.target && e.target.tagName ? e.target.tagName.toLowerCase() : '';
    }

    function inputType(e) {
        return e.target && e.target.type ? String(e.target.type).toLowerCase() : '';
    }

    window.addEventListener('scroll', function () {
        cefBehaviorHandler.notifyScroll();
    }, true);

    document.addEventListener('focusin', function (e) {
        cefBehaviorHandler.focusIn(targetType(e), inputType(e));
    }, true);

    document.addEventListener('focusout', function (e) {
        cefBehaviorHandler.focusOut(targetType(e), inputType(e));
    }, true);

    document.addEventListener('click', function (e) {
        var link = e.target;
        while (link && link.tagName !== 'A') {
            link = link.parentNode;
        }
        if (link && link.href && (link.getAttribute('target') || '').toLowerCase() === '_blank') {
            e.preventDefault();
            cefBehaviorHandler.notifyLinkClicked(link.href);
        }
    }, true);
})();
