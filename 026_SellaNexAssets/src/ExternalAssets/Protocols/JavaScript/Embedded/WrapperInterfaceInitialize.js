// Script side of IFWJavaScripWrapperInterface: the .NET object given as INSTANCE_JS_NAME is
// replaced by this script object, which keeps it to ask for ids and to send notifications.
// Objects and arrays go to .NET as "wrapper_" / "arrayWrapper_" ids, promises as invoke ids.
INSTANCE_JS_NAME = (function (native, global) {
    var ids = [], objects = [], byId = {};

    function register(value) {
        var index = objects.indexOf(value);
        if (index >= 0) {
            return ids[index];
        }
        var id = value instanceof Array ? native.newArrayWrapperId() : native.newObjectWrapperId();
        ids.push(id);
        objects.push(value);
        byId[id] = value;
        return id;
    }

    function get(id) {
        if (!byId.hasOwnProperty(id)) {
            throw new Error('Unknown wrapper ' + id);
        }
        return byId[id];
    }

    function toNative(value) {
        if (value === null || value === undefined || typeof value === 'function') {
            return null;
        }
        if (typeof value !== 'object' || value instanceof Date) {
            return value;
        }
        if (typeof value.then === 'function') {
            var invokeId = native.newInvokeId();
            value.then(function (result) {
                native.notifyPromiseTerminated(invokeId, toNative(result));
            }, function (error) {
                native.notifyPromiseError(invokeId, String(error));
            });
            return invokeId;
        }
        return register(value);
    }

    function fromNative(value) {
        if (typeof value === 'string' && byId.hasOwnProperty(value)) {
            return byId[value];
        }
        if (value instanceof Array) {
            return value.map(fromNative);
        }
        return value;
    }

    return {
        createInstance: function (className) {
            var type = global[className];
            if (type === undefined || type === null) {
                throw new Error('Unknown class ' + className);
            }
            return register(typeof type === 'function' ? new type() : type);
        },
        getProperty: function (id, name) {
            return toNative(get(id)[name]);
        },
        setProperty: function (id, name, value) {
            get(id)[name] = fromNative(value);
        },
        invoke: function (id, name, args) {
            var target = get(id);
            return toNative(target[name].apply(target, fromNative(args || [])));
        },
        addListenerForProperty: function (id, name) {
            var target = get(id);
            var descriptor = Object.getOwnPropertyDescriptor(target, name);
            if (descriptor && !descriptor.configurable) {
                return;
            }
            var value = target[name];
            var getter = descriptor && descriptor.get ? descriptor.get : function () { return value; };
            var setter = descriptor && descriptor.get ? descriptor.set : function (newValue) { value = newValue; };
            Object.defineProperty(target, name, {
                get: getter,
                set: function (newValue) {
                    var oldValue = getter.call(target);
                    if (setter) {
                        setter.call(target, newValue);
                    }
                    if (getter.call(target) !== oldValue) {
                        native.notifyPropertyChanged(id, name);
                    }
                },
                enumerable: true,
                configurable: true
            });
        },
        isEventEmitter: function (id) {
            return typeof get(id).on === 'function';
        },
        addListenerForTrigger: function (id, name) {
            var target = get(id);
            if (typeof target.on !== 'function') {
                return;
            }
            target.on(name, function () {
                native.notifyTrigger(id, name, Array.prototype.slice.call(arguments).map(toNative));
            });
        },
        getArrayLength: function (id) {
            return get(id).length;
        },
        getSubArray: function (id, minIndex, maxIndex) {
            return get(id).slice(minIndex, maxIndex).map(toNative);
        },
        disposeWrapper: function (id) {
            var index = ids.indexOf(id);
            if (index >= 0) {
                ids.splice(index, 1);
                objects.splice(index, 1);
                delete byId[id];
            }
        }
    };
})(INSTANCE_JS_NAME, this);
