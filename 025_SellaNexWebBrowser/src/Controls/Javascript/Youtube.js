// Served as telvefen://youtube/Youtube.js by YoutubeSchemeHandler to the player page
// telvefen://youtube/youtube.html. Once the page is loaded, IFWYoutubeControl creates
// document.ytp = new YoutubeAsset({ autoplay, playLoop, volume, speed, pauseWhenHidden,
// autoplayOnRewind, youtubeURLOrID }) and drives it through the methods below. The player's events go
// back to the control through the host object youtubeJSHandler (YoutubeJSHandler). The control counts
// the volume from 0 to 1 and the time in milliseconds; YouTube counts 0 to 100 and seconds.
(function () {
    var apiReady = false;
    var waiting = [];

    // Called by the YouTube IFrame API once it is loaded.
    window.onYouTubeIframeAPIReady = function () {
        apiReady = true;
        for (var i = 0; i < waiting.length; i++) {
            waiting[i]();
        }
        waiting = [];
    };

    var api = document.createElement('script');
    api.src = 'https://www.youtube.com/iframe_api';
    document.getElementsByTagName('head')[0].appendChild(api);

    function notify(name, value) {
        if (typeof youtubeJSHandler === 'undefined') {
            return;
        }
        if (arguments.length > 1) {
            youtubeJSHandler[name](value);
        } else {
            youtubeJSHandler[name]();
        }
    }

    // Takes a video id or a YouTube address (watch?v=, youtu.be/, embed/, v/).
    function toVideoId(urlOrId) {
        if (!urlOrId) {
            return '';
        }
        var match = /(?:[?&]v=|youtu\.be\/|\/embed\/|\/v\/)([\w-]{11})/.exec(urlOrId);
        return match ? match[1] : urlOrId;
    }

    function YoutubeAsset(options) {
        var self = this;
        this.autoplay = !!options.autoplay;
        this.playLoop = !!options.playLoop;
        this.volume = options.volume;
        this.speed = options.speed;
        this.pauseWhenHidden = !!options.pauseWhenHidden;
        this.autoplayOnRewind = !!options.autoplayOnRewind;
        this.videoId = toVideoId(options.youtubeURLOrID);
        this.player = null;
        this.ready = false;
        this.stopping = false;
        this.lastTime = 0;
        this.lastPoll = 0;
        this.lastVolume = null;

        var create = function () { self.createPlayer(); };
        if (apiReady) {
            create();
        } else {
            waiting.push(create);
        }

        document.addEventListener('visibilitychange', function () {
            if (document.hidden && self.pauseWhenHidden) {
                self.pause();
            }
        });
    }

    YoutubeAsset.prototype.createPlayer = function () {
        var self = this;
        // The player replaces the element it is given, so it gets one inside the sized container.
        var holder = document.createElement('div');
        document.getElementById('youtubePlayer').appendChild(holder);
        this.player = new YT.Player(holder, {
            width: '100%',
            height: '100%',
            videoId: this.videoId,
            playerVars: { autoplay: 0, controls: 1, rel: 0, playsinline: 1 },
            events: {
                onReady: function () { self.onReady(); },
                onStateChange: function (e) { self.onStateChange(e.data); }
            }
        });
    };

    YoutubeAsset.prototype.onReady = function () {
        var self = this;
        this.ready = true;
        this.setVolume(this.volume);
        this.player.setPlaybackRate(this.speed);
        this.lastPoll = Date.now();
        setInterval(function () { self.poll(); }, 250);
        if (this.autoplay) {
            this.play();
        }
    };

    YoutubeAsset.prototype.onStateChange = function (state) {
        if (state === YT.PlayerState.PLAYING) {
            notify('playing');
        } else if (state === YT.PlayerState.PAUSED) {
            // The pause that stop() makes is not reported: the control is stopped, not paused.
            if (this.stopping) {
                this.stopping = false;
            } else {
                notify('paused');
            }
        } else if (state === YT.PlayerState.ENDED) {
            if (this.playLoop) {
                this.player.seekTo(0, true);
                this.player.playVideo();
                notify('looped');
            } else {
                notify('ended');
            }
        }
    };

    // Reports the position while it changes, a jump in it (a seek) and a volume changed in the
    // player's own controls.
    YoutubeAsset.prototype.poll = function () {
        var now = Date.now();
        var time = this.player.getCurrentTime() * 1000;
        var playing = this.player.getPlayerState() === YT.PlayerState.PLAYING;
        var expected = this.lastTime + (playing ? (now - this.lastPoll) * this.player.getPlaybackRate() : 0);
        if (Math.abs(time - expected) > 1000) {
            notify('timelineMoved');
        }
        if (time !== this.lastTime) {
            notify('reachedTime', time);
        }
        this.lastTime = time;
        this.lastPoll = now;

        var volume = this.player.isMuted() ? 0 : this.player.getVolume();
        if (this.lastVolume !== null && volume !== this.lastVolume) {
            notify('volumeChanged', volume / 100);
        }
        this.lastVolume = volume;
    };

    YoutubeAsset.prototype.turnLoopModeOn = function () {
        this.playLoop = true;
    };

    YoutubeAsset.prototype.turnLoopModeOff = function () {
        this.playLoop = false;
    };

    YoutubeAsset.prototype.changeSpeed = function (speed) {
        this.speed = speed;
        if (this.ready) {
            this.player.setPlaybackRate(speed);
        }
    };

    YoutubeAsset.prototype.changeContent = function (urlOrId) {
        this.videoId = toVideoId(urlOrId);
        if (this.ready) {
            if (this.autoplay) {
                this.player.loadVideoById(this.videoId);
            } else {
                this.player.cueVideoById(this.videoId);
            }
        }
    };

    YoutubeAsset.prototype.play = function () {
        if (this.ready) {
            this.player.playVideo();
        }
    };

    YoutubeAsset.prototype.pause = function () {
        if (this.ready) {
            this.player.pauseVideo();
        }
    };

    // Pauses at the start of the video.
    YoutubeAsset.prototype.stop = function () {
        if (this.ready) {
            this.stopping = this.player.getPlayerState() === YT.PlayerState.PLAYING;
            this.player.pauseVideo();
            this.player.seekTo(0, true);
        }
    };

    YoutubeAsset.prototype.rewind = function () {
        if (this.ready) {
            this.player.seekTo(0, true);
            notify('rewound');
            if (this.autoplayOnRewind) {
                this.player.playVideo();
            }
        }
    };

    YoutubeAsset.prototype.setVolume = function (volume) {
        this.volume = volume;
        if (this.ready) {
            var value = Math.round(volume * 100);
            this.player.setVolume(value);
            if (value > 0) {
                this.player.unMute();
            }
            // Set here so that the next poll does not report this change back.
            this.lastVolume = value;
        }
    };

    YoutubeAsset.prototype.setTimeline = function (milliseconds) {
        if (this.ready) {
            this.player.seekTo(milliseconds / 1000, true);
        }
    };

    window.YoutubeAsset = YoutubeAsset;
})();
