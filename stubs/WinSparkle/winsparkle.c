/* Stands in for the native WinSparkle updater: exports the functions tordaVel's WinSparkle.cs declares, and checks for no updates (no update server can be reached). */
#include <wchar.h>

#define EXPORT __declspec(dllexport)

EXPORT void __cdecl win_sparkle_set_can_shutdown_callback(int (__cdecl *callback)(void)) { (void)callback; }
EXPORT void __cdecl win_sparkle_set_shutdown_request_callback(void (__cdecl *callback)(void)) { (void)callback; }
EXPORT void __cdecl win_sparkle_init(void) { }
EXPORT void __cdecl win_sparkle_cleanup(void) { }
EXPORT void __cdecl win_sparkle_set_appcast_url(const char *url) { (void)url; }
EXPORT void __cdecl win_sparkle_set_app_details(const wchar_t *company_name, const wchar_t *app_name, const wchar_t *app_version) { (void)company_name; (void)app_name; (void)app_version; }
EXPORT void __cdecl win_sparkle_set_app_build_version(const wchar_t *build) { (void)build; }
EXPORT void __cdecl win_sparkle_set_registry_path(const char *path) { (void)path; }
EXPORT void __cdecl win_sparkle_check_update_with_ui(void) { }
EXPORT void __cdecl win_sparkle_check_update_without_ui(void) { }
EXPORT void __cdecl win_sparkle_set_automatic_check_for_updates(int state) { (void)state; }
