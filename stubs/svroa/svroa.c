/*
 * Stand-in for svroa.dll, the VROA test engine that Modules.VROA.VROAWrapper's NativeMethods calls (outside native code
 * that no registry serves; the real engine runs the test with the child's client app over the
 * network). It is NOT the engine's method and has no child's responses: it runs from the host's
 * calls alone, with this rule:
 *
 *   OpenVROA refuses port 0; otherwise it keeps the registered callbacks and reports HandshakeOK.
 *   When the host sets the patient's status to present (SetPatientStatus(1), the last call of its
 *   set-up, after it has filled the buffers that the Report callbacks hand over), the engine reads
 *   the maximum levels, the offered frequencies and the transducer through the Report callbacks and
 *   enters the test (EnterTest; it goes on only when the host answers 1, then ModeEntry Automatic).
 *   It presents each offered frequency of the 8-entry table once per ear (left then right; one
 *   binaural ear for sound field under the binaural convention), as a warble of 1 s at half that
 *   frequency's maximum level, rounded down to 5 dB, and after each ear a reward of 2 s: the
 *   title whose place is the number of stimuli presented so far, modulo the number of titles that
 *   the host set (none without titles).
 *   SaveVROAResults hands back, per ear, the level presented at each frequency as the threshold
 *   (999 where the frequency was not presented; a binaural run fills both ears) and a UTF-16 log,
 *   one line per stimulus in the engine's codes: "E<ear>F<frequency index> <level>dB".
 *   QuitTestByHost ends the test and calls ClientAppQuitTest.
 *
 * Under Mono (VROAWrapper.dll.config) the wrapper's user32 calls come here as well: CreateWindowExW
 * gives the next of a running count of handles, DestroyWindow answers 1 for a handle it gave.
 */
#include <stdint.h>
#include <string.h>

#define FREQUENCIES 8
#define LOG_UNITS 4096

typedef void (*void_callback)(void);
typedef int (*int_callback)(void);
typedef int *(*buffer_callback)(void);
typedef void (*mode_callback)(int mode);
typedef void (*stimulus_callback)(int stimulus_type, int ear, int freq_id, int level, int ms_length);
typedef void (*reward_callback)(int reward_id, int ms_duration);
typedef void (*reward2_callback)(int reward_id, int ms_duration, int flag);
typedef void (*results_callback)(int *left_thresholds, int *right_thresholds, uint16_t *log);

static void_callback on_handshake_ok, on_close_connection, on_network_error, on_client_app_quit_test;
static int_callback on_enter_test, on_report_transducer;
static buffer_callback on_report_max_levels, on_report_frequencies;
static mode_callback on_mode_entry;
static stimulus_callback on_present_stimulus;
static reward_callback on_present_reward;
static reward2_callback on_present_reward2;
static results_callback on_save_results;

static int is_open, is_in_test, ff_binaural, patient_status, onset_delay, titles;
static int presented[3][FREQUENCIES]; /* level per ear (left, right, binaural) and frequency, -1 if none */
static uint16_t log_text[LOG_UNITS];
static int log_length;
static intptr_t windows;

enum { EAR_LEFT, EAR_RIGHT, EAR_BINAURAL };
enum { TRANSDUCER_FF = 1 };
enum { STIMULUS_WARBLE = 1 };
enum { MODE_AUTOMATIC = 2 };

static void log_append(const char *text)
{
    while (*text && log_length < LOG_UNITS - 1)
        log_text[log_length++] = (uint16_t)(unsigned char)*text++;
    log_text[log_length] = 0;
}

static void log_number(int value)
{
    char digits[12];
    int count = 0;
    if (value < 0) {
        log_append("-");
        value = -value;
    }
    do {
        digits[count++] = (char)('0' + value % 10);
        value /= 10;
    } while (value > 0);
    while (count > 0) {
        char digit[2] = { digits[--count], 0 };
        log_append(digit);
    }
}

static void reset_test(void)
{
    memset(presented, 0xff, sizeof presented);
    log_length = 0;
    log_text[0] = 0;
}

/* The test as the rule above runs it. */
static void run_test(void)
{
    int *max_levels = on_report_max_levels ? on_report_max_levels() : 0;
    int *offered = on_report_frequencies ? on_report_frequencies() : 0;
    int transducer = on_report_transducer ? on_report_transducer() : 0;
    int ears[2] = { EAR_LEFT, EAR_RIGHT };
    int ear_count = 2, stimuli = 0;

    if (!max_levels || !offered || !on_enter_test)
        return;
    reset_test();
    is_in_test = 1;
    if (on_enter_test() != 1) {
        is_in_test = 0;
        return;
    }
    if (on_mode_entry)
        on_mode_entry(MODE_AUTOMATIC);
    if (transducer == TRANSDUCER_FF && ff_binaural) {
        ears[0] = EAR_BINAURAL;
        ear_count = 1;
    }
    for (int e = 0; e < ear_count && is_in_test; e++) {
        for (int f = 0; f < FREQUENCIES && is_in_test; f++) {
            int level;
            if (!offered[f])
                continue;
            level = max_levels[f] / 2 / 5 * 5;
            presented[ears[e]][f] = level;
            stimuli++;
            log_append("E");
            log_number(ears[e]);
            log_append("F");
            log_number(f);
            log_append(" ");
            log_number(level);
            log_append("dB\r\n");
            if (on_present_stimulus)
                on_present_stimulus(STIMULUS_WARBLE, ears[e], f, level, 1000);
        }
        if (titles > 0 && on_present_reward && is_in_test)
            on_present_reward(stimuli % titles, 2000);
    }
}

int OpenVROA(int hWnd, int port)
{
    (void)hWnd;
    if (port == 0)
        return 0;
    is_open = 1;
    is_in_test = 0;
    reset_test();
    if (on_handshake_ok)
        on_handshake_ok();
    return 1;
}

void CloseVROA(void)
{
    is_open = 0;
    is_in_test = 0;
}

void QuitTestByHost(void)
{
    if (!is_open)
        return;
    is_in_test = 0;
    if (on_client_app_quit_test)
        on_client_app_quit_test();
}

void SaveVROAResults(void)
{
    int left[FREQUENCIES], right[FREQUENCIES];
    if (!is_open || !on_save_results)
        return;
    for (int f = 0; f < FREQUENCIES; f++) {
        int binaural = presented[EAR_BINAURAL][f];
        left[f] = binaural >= 0 ? binaural : presented[EAR_LEFT][f] >= 0 ? presented[EAR_LEFT][f] : 999;
        right[f] = binaural >= 0 ? binaural : presented[EAR_RIGHT][f] >= 0 ? presented[EAR_RIGHT][f] : 999;
    }
    on_save_results(left, right, log_text);
}

void SetFFConvention(int binaural) { ff_binaural = binaural; }

void SetPatientStatus(int status)
{
    patient_status = status;
    if (status && is_open && !is_in_test)
        run_test();
}

void SetStimOnsetDelay(int delay) { onset_delay = delay; }

/* The titles arrive as one comma-separated UTF-16 string; the engine counts the named ones. */
void SetRewardsTitles(const uint16_t *text)
{
    int named = 0;
    titles = 0;
    for (; text && *text; text++) {
        if (*text == ',') {
            titles += named;
            named = 0;
        } else if (*text != ' ') {
            named = 1;
        }
    }
    titles += named;
}

void RegisterCallbackOnHandshakeOK(void *callback) { on_handshake_ok = (void_callback)callback; }
void RegisterCallbackOnClientAppCloseConnection(void *callback) { on_close_connection = (void_callback)callback; }
void RegisterCallbackOnNetworkError(void *callback) { on_network_error = (void_callback)callback; }
void RegisterCallbackOnEnterTest(void *callback) { on_enter_test = (int_callback)callback; }
void RegisterCallbackOnClientAppQuitTest(void *callback) { on_client_app_quit_test = (void_callback)callback; }
void RegisterCallbackOnReportMaxTestLevels(void *callback) { on_report_max_levels = (buffer_callback)callback; }
void RegisterCallbackOnReportAvailableTestFrequencies(void *callback) { on_report_frequencies = (buffer_callback)callback; }
void RegisterCallbackOnReportTestTransducerType(void *callback) { on_report_transducer = (int_callback)callback; }
void RegisterCallbackOnModeEntry(void *callback) { on_mode_entry = (mode_callback)callback; }
void RegisterCallbackOnPresentStimulus(void *callback) { on_present_stimulus = (stimulus_callback)callback; }
void RegisterCallbackOnPresentReward(void *callback) { on_present_reward = (reward_callback)callback; }
void RegisterCallbackOnPresentReward2Monitors(void *callback) { on_present_reward2 = (reward2_callback)callback; }
void RegisterCallbackOnSaveResults(void *callback) { on_save_results = (results_callback)callback; }

void *CreateWindowExW(int exStyle, const uint16_t *className, const uint16_t *windowName, int style, int x, int y,
                      int width, int height, void *parent, void *menu, void *instance, void *param)
{
    (void)exStyle; (void)className; (void)windowName; (void)style; (void)x; (void)y;
    (void)width; (void)height; (void)parent; (void)menu; (void)instance; (void)param;
    return (void *)++windows;
}

int DestroyWindow(int hWnd) { return hWnd > 0 && hWnd <= windows; }
