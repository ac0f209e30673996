/*
 * Application lifecycle statuses, backed by int, with NONE as the default zero value.
 */
#pragma warning disable 1591

namespace XSightService.Cookers.Application;

public enum AppStatus :  int {
    NONE, ENROLL, INSTALL, UPDATE, UNINSTALL, STORAGE
}
