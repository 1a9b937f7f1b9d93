// The JavaScript the app's C# calls through IJSRuntime (InvokeVoidAsync). Loaded by index.html
// before _framework/blazor.webview.js. Needs lib/qrcode-generator/qrcode.js (global `qrcode`).
(function () {
    'use strict';

    // Runs fn(element) once the element with this id is in the document. Blazor may render a
    // panel's content only when it is shown, after the C# side has already made its call, so a
    // missing element is waited for (one pending wait per id; a newer call replaces it).
    var waits = {};
    function withElement(id, fn) {
        if (waits[id]) { waits[id].disconnect(); delete waits[id]; }
        var el = document.getElementById(id);
        if (el) { fn(el); return; }
        var observer = new MutationObserver(function () {
            var found = document.getElementById(id);
            if (!found) return;
            observer.disconnect();
            delete waits[id];
            fn(found);
        });
        waits[id] = observer;
        observer.observe(document.documentElement, { childList: true, subtree: true });
    }

    function invoke(dotnetRef, method) {
        if (!dotnetRef) return;
        // A component that is gone rejects the call; nothing is left to do then.
        dotnetRef.invokeMethodAsync(method).catch(function (e) { console.warn(method, e); });
    }

    // ---- JsFunction (MainLayout, _List_SPE) ----
    function onScroll() {
        document.body.classList.toggle('scrolled', window.scrollY > 0);
    }

    window.JsFunction = {
        // Screen height in dp (= CSS px in the web view); panels size from it so they do not
        // shrink when the soft keyboard narrows the viewport.
        setAppHeight: function (height) {
            var h = Number(height) > 0 ? Number(height) : window.innerHeight;
            document.documentElement.style.setProperty('--app-height', h + 'px');
        },
        addScrollListener: function () {
            window.removeEventListener('scroll', onScroll);
            window.addEventListener('scroll', onScroll, { passive: true });
            onScroll();
        },
        removeScrollListener: function () {
            window.removeEventListener('scroll', onScroll);
            document.body.classList.remove('scrolled');
        },
        scrollToTop: function () {
            window.scrollTo(0, 0);
        }
    };

    // ---- XQRCode (Card_Spe_Student: <div id="qrcode">) ----
    window.XQRCode = {
        makeCode: function (code) {
            withElement('qrcode', function (el) {
                el.innerHTML = '';
                if (code === null || code === undefined || String(code) === '') return;
                var qr = qrcode(0, 'M');               // 0: smallest version that fits
                qr.addData(String(code), 'Byte');
                qr.make();
                el.innerHTML = qr.createSvgTag({ cellSize: 4, margin: 2, alt: String(code) });
            });
        }
    };

    // ---- CanvasImage (ColorTest: <canvas id="imgCanvas">) ----
    var plate = { canvasId: 'imgCanvas', image: null, loading: null, angle: 0 };

    function normAngle(angle) {
        var a = Math.round(Number(angle) || 0) % 360;
        return a < 0 ? a + 360 : a;
    }

    function drawPlate() {
        withElement(plate.canvasId, function (canvas) {
            var ctx = canvas.getContext('2d');
            var img = plate.image;
            if (!img) {
                ctx.clearRect(0, 0, canvas.width, canvas.height);
                return;
            }
            var w = img.naturalWidth, h = img.naturalHeight;
            var turned = plate.angle === 90 || plate.angle === 270;
            canvas.width = turned ? h : w;           // setting the size also clears the canvas
            canvas.height = turned ? w : h;
            ctx.save();
            ctx.translate(canvas.width / 2, canvas.height / 2);
            ctx.rotate(plate.angle * Math.PI / 180);
            ctx.drawImage(img, -w / 2, -h / 2);
            ctx.restore();
        });
    }

    window.CanvasImage = {
        initBase64: function (canvasId, angle, dataUri) {
            plate.canvasId = canvasId || 'imgCanvas';
            plate.angle = normAngle(angle);
            var img = new Image();
            plate.loading = img;
            img.onload = function () {
                if (plate.loading !== img) return;   // a later plate was asked for meanwhile
                plate.image = img;
                drawPlate();
            };
            img.onerror = function () {
                if (plate.loading !== img) return;
                console.warn('CanvasImage: the plate image could not be decoded');
                plate.image = null;
                drawPlate();
            };
            img.src = dataUri;
        },
        rotate: function (angle) {
            plate.angle = normAngle(angle);
            drawPlate();
        }
    };

    // ---- LongPressHelper (_Footer_PE: long press on its scan button opens the student list) ----
    var LONG_PRESS_MS = 600, MOVE_TOLERANCE = 10;
    var TARGET = '.footer-pe .scancode';
    var press = { ref: null, timer: 0, x: 0, y: 0, el: null, fired: false, installed: false };

    function cancelPress() {
        if (press.timer) clearTimeout(press.timer);
        press.timer = 0;
    }

    function firePress() {
        cancelPress();
        press.fired = true;
        invoke(press.ref, 'OnLongPress');
    }

    function installLongPress() {
        if (press.installed) return;
        press.installed = true;
        document.addEventListener('pointerdown', function (e) {
            cancelPress();
            press.fired = false;                     // a new press: no click is swallowed any more
            var el = e.target.closest && e.target.closest(TARGET);
            if (!el || (e.pointerType === 'mouse' && e.button !== 0)) return;
            press.el = el; press.x = e.clientX; press.y = e.clientY;
            press.timer = setTimeout(firePress, LONG_PRESS_MS);
        }, true);
        document.addEventListener('pointermove', function (e) {
            if (press.timer && Math.hypot(e.clientX - press.x, e.clientY - press.y) > MOVE_TOLERANCE) cancelPress();
        }, true);
        ['pointerup', 'pointercancel'].forEach(function (type) {
            document.addEventListener(type, cancelPress, true);
        });
        // The click that ends a long press must not also start a scan.
        window.addEventListener('click', function (e) {
            if (!press.fired) return;
            press.fired = false;
            if (press.el && press.el.contains(e.target)) {
                e.stopPropagation();
                e.preventDefault();
            }
        }, true);
        // A touch held still raises contextmenu on a phone: no menu, and it counts as the press.
        document.addEventListener('contextmenu', function (e) {
            if (!(e.target.closest && e.target.closest(TARGET))) return;
            e.preventDefault();
            if (press.timer) firePress();
        }, true);
    }

    window.LongPressHelper = {
        // Each _Footer_PE registers itself on first render; the latest one is the one on screen.
        addLongPressListener: function (dotnetRef) {
            press.ref = dotnetRef;
            installLongPress();
        }
    };

    // ---- Backdrop clicks (InputExDict, Select_WorkScope, _Select_Spe_Student) ----
    // Each panel registers when it has opened and removes itself when it has closed. Panels nest
    // (an InputExDict inside the student picker), so the registrations form a stack and a click on
    // a backdrop goes to the most recently opened panel. The backdrop element is rendered by Blazor
    // and may appear after the call, hence one delegated listener on the document.
    var backdropRefs = [];
    var backdropInstalled = false;

    window.addBackdropClickListener = function (dotnetRef) {
        backdropRefs.push(dotnetRef);
        if (backdropInstalled) return;
        backdropInstalled = true;
        document.addEventListener('click', function (e) {
            if (!backdropRefs.length) return;
            if (!(e.target.closest && e.target.closest('.offcanvas-backdrop'))) return;
            invoke(backdropRefs[backdropRefs.length - 1], 'OnBackdropClick');
        });
    };

    window.removeBackdropClickListener = function () {
        backdropRefs.pop();
    };
})();
