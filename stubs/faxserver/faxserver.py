#!/usr/bin/env python3
"""Stand-in for the fax service (AlneNix / EvbeBex XML-RPC), for Welveno's development and tests.

This is NOT the real fax service. It answers every XML-RPC method Welveno's EvbeBexClient
calls, with state computed from the calls (accounts, prepared files, fax jobs) and kept in a
state directory, so that a restart carries on where it stopped. It has no fax line (every
dialled fax ends Failed) and takes no payments (credit purchases are always refused; balances
stay at 0). Prepared files are served by HTTP GET at /prepared/<name>. Python 3 standard
library only.

Usage: python3 faxserver.py [--host 127.0.0.1] [--port 80] [--state-dir DIR]
                            [--version 2.873] [--download URL] [--required]
"""

import argparse
import json
import os
import secrets
import socketserver
import sys
import threading
import time
from pathlib import Path
from xmlrpc.server import SimpleXMLRPCRequestHandler, SimpleXMLRPCServer

# --- The service's reference data ---

# CountryId, Country, ISOCode, CountryCode,
# 1Page_FaxItCredit, 1Page_OnceOff, NPage_FaxItCredit, NPage_OnceOff (USD)
COUNTRIES = [
    (1, "United States", "US", 1, 0.10, 0.99, 1.00, 2.99),
    (2, "Canada", "CA", 1, 0.10, 0.99, 1.00, 2.99),
    (3, "United Kingdom", "GB", 44, 0.15, 1.49, 1.50, 3.99),
    (4, "Germany", "DE", 49, 0.15, 1.49, 1.50, 3.99),
]
COUNTRY_BY_ID = {c[0]: c for c in COUNTRIES}

FAX_STATUS_CODES = [("Q", "Queued"), ("S", "Sending"), ("D", "Done"), ("F", "Failed")]
FAX_STATUS_TEXT = dict(FAX_STATUS_CODES)
UPLOAD_STATUS_CODES = [(1, "Upload received"), (2, "Converting"), (3, "Prepared"),
                       (4, "Upload failed")]

# FaxItCreditPurchaseId, USDAmount, USDBonus
CREDIT_PACKAGES = [(1, 10.0, 0.0), (2, 25.0, 2.5), (3, 50.0, 7.5), (4, 100.0, 20.0)]

CONVERSION_EXTENSIONS = ["doc", "docx", "rtf", "txt", "pdf", "html", "htm", "xls", "xlsx",
                         "jpg", "jpeg", "gif", "png", "bmp"]
PREFERRED_EXTENSIONS = ["ps", "tif", "tiff"]

TERMS_AND_CONDITIONS = (
    "FaxIt Nice - Terms and Conditions (development stand-in)\n\n"
    "This text comes from a local stand-in for the fax service, used while developing and\n"
    "testing Welveno; it is not the real service's terms. No fax is really dialled, no payment\n"
    "is taken, and accounts, files and jobs are kept in a local state directory.\n")

# --- State, saved to the state directory after every call; every XML-RPC call runs under LOCK ---

LOCK = threading.Lock()
USERS = {}      # username -> account
PREPARED = {}   # prepared file name -> {"path": ..., "pages": int}
JOBS = {}       # EvbeBexJobId -> job
NEXT = {"job": 1, "prepared": 1}
CONFIG = {}     # set in main(): base_url, state_dir, prepared_dir, version, download, required
METHODS = {}    # XML-RPC method name -> wrapped function

BAD_LOGIN = "Invalid username or password"

def ok(**fields):
    return dict(Status=1, **fields)

def fail(error):
    return {"Status": 0, "Error": str(error)}

def to_int(value):
    try:
        return int(value)
    except (TypeError, ValueError):
        return None

def text(args, key):
    value = args.get(key, "")
    return "" if value is None else str(value)

def rpc(name, login=False, job=False, array=False):
    """Register func under its exact method name. login: check Username/Password and pass the
    account; job: also pass the caller's own job named by EvbeBexJobId; array: wrap a refusal."""
    def deco(func):
        def call(args=None):
            args = args if isinstance(args, dict) else {}
            with LOCK:
                extra = []
                if login or job:
                    user = USERS.get(text(args, "Username"))
                    if user is None or user["Password"] != text(args, "Password"):
                        return [fail(BAD_LOGIN)] if array else fail(BAD_LOGIN)
                    extra.append(user)
                if job:
                    found = JOBS.get(to_int(args.get("EvbeBexJobId")))
                    if found is None or found["Owner"] != user["Username"]:
                        return fail("No such fax job: %s" % text(args, "EvbeBexJobId"))
                    extra.append(found)
                result = func(args, *extra)
                save_state()
                return result
        METHODS[name] = call
        return func
    return deco

def state_file():
    return os.path.join(CONFIG["state_dir"], "state.json")

def save_state():
    with open(state_file() + ".new", "w") as f:
        json.dump({"users": USERS, "prepared": PREPARED, "jobs": JOBS, "next": NEXT}, f)
    os.replace(state_file() + ".new", state_file())

def load_state():
    if os.path.isfile(state_file()):
        state = json.loads(Path(state_file()).read_text())
        USERS.update(state["users"])
        PREPARED.update(state["prepared"])
        JOBS.update((int(job_id), job) for job_id, job in state["jobs"].items())
        NEXT.update(state["next"])

def valid_fax_number(number):
    digits = "".join(ch for ch in number if ch not in " ()-.+")
    return digits.isdigit() and 4 <= len(digits) <= 20

def prepared_url(name):
    return "%s/prepared/%s" % (CONFIG["base_url"], name)


# --- Accounts ---

@rpc("EvbeBex/registerUser")
def register_user(args):
    for key in ("Name", "Username", "Password", "Email", "PrimaryPhone"):
        if not text(args, key).strip():
            return fail("Missing required field: %s" % key)
    username = text(args, "Username")
    if username in USERS:
        return fail("The username '%s' is already taken" % username)
    user = {k: text(args, k) for k in ("Username", "Password", "Name", "BusinessName",
                                       "PrimaryPhone", "PrimaryFax", "ReferralMedium",
                                       "PromoCode")}
    user.update(UserEmail=text(args, "Email"), DisableAutoCoverPage=False, USDBalance=0.0)
    USERS[username] = user
    return ok()

@rpc("AlneNix/validateUserLogonCredentials", login=True)
def validate_user(args, user):
    return ok(Name=user["Name"], BusinessName=user["BusinessName"],
              UserEmail=user["UserEmail"], PrimaryPhone=user["PrimaryPhone"],
              PrimaryFax=user["PrimaryFax"],
              DisableAutoCoverPage=bool(user["DisableAutoCoverPage"]), ReceivingUser=False)

@rpc("AlneNix/updateUserInfo", login=True)
def update_user_info(args, user):
    for key in ("Name", "UserEmail", "PrimaryPhone"):
        if key in args and not text(args, key).strip():
            return fail("Missing required field: %s" % key)
    for key in ("Name", "BusinessName", "UserEmail", "PrimaryPhone", "PrimaryFax"):
        if key in args:
            user[key] = text(args, key)
    if "DisableAutoCoverPage" in args:   # sent as 1 or 0
        user["DisableAutoCoverPage"] = bool(to_int(args["DisableAutoCoverPage"]))
    return ok()

@rpc("AlneNix/changeUserPassword", login=True)
def change_user_password(args, user):
    new, confirm = text(args, "NewPassword"), text(args, "ConfirmPassword")
    if new != confirm:
        return fail("The new password and its confirmation do not match")
    if not new:
        return fail("The new password must not be empty")
    user["Password"] = new
    return ok()


# --- Reference data ---

@rpc("EvbeBex/getSupportedCountries")
def get_supported_countries(args):
    return [ok(CountryId=c[0], Country=c[1], ISOCode=c[2], CountryCode=c[3])
            for c in COUNTRIES]

@rpc("EvbeBex/getPricingInfo")
def get_pricing_info(args):
    country = COUNTRY_BY_ID.get(to_int(args.get("CountryId")))
    if country is None:
        return fail("Unknown CountryId: %s" % text(args, "CountryId"))
    return {"Status": 1, "1Page_FaxItCredit": country[4], "1Page_OnceOff": country[5],
            "NPage_FaxItCredit": country[6], "NPage_OnceOff": country[7]}

@rpc("EvbeBex/getFaxStatusCodes")
def get_fax_status_codes(args):
    return [ok(FaxStatusId=code, Description=desc) for code, desc in FAX_STATUS_CODES]

@rpc("AlneNix/getStatusCodes")
def get_status_codes(args):
    return [ok(StatusId=code, Description=desc) for code, desc in UPLOAD_STATUS_CODES]

@rpc("EvbeBex/getSupportedFileExtensions")
def get_supported_file_extensions(args):
    return ok(ConversionExtensions=CONVERSION_EXTENSIONS,
              PreferredExtensions=PREFERRED_EXTENSIONS)

@rpc("AlneNix/getTermsAndConditions")
def get_terms_and_conditions(args):
    return ok(TandC=TERMS_AND_CONDITIONS)   # no TandCURL: Welveno shows the text itself

@rpc("AlneNix/getVersionInfo")
def get_version_info(args):
    return ok(Version=CONFIG["version"], HTTPDownload=CONFIG["download"],
              RequiredUpdate=CONFIG["required"])


# --- Credit (billing is not rebuilt) ---

@rpc("EvbeBex/getFaxItCreditPurchases")
def get_fax_it_credit_purchases(args):
    return [ok(FaxItCreditPurchaseId=pid, USDAmount=amount, USDBonus=bonus)
            for pid, amount, bonus in CREDIT_PACKAGES]

@rpc("EvbeBex/getFaxItCreditBalance", login=True)
def get_fax_it_credit_balance(args, user):
    return ok(USDBalance=float(user["USDBalance"]))

@rpc("EvbeBex/purchaseFaxItCredit", login=True)
def purchase_fax_it_credit(args, user):
    if to_int(args.get("FaxItCreditPurchaseId")) not in [p[0] for p in CREDIT_PACKAGES]:
        return fail("Unknown FaxItCreditPurchaseId: %s" % text(args, "FaxItCreditPurchaseId"))
    return fail("The payment was not taken: this stand-in of the fax service does not "
                "process card payments, so no credit was added.")

def luhn_ok(number):
    if not number.isdigit() or not 12 <= len(number) <= 19:
        return False
    total = 0
    for i, ch in enumerate(reversed(number)):
        d = int(ch) * (2 if i % 2 else 1)
        total += d - 9 if d > 9 else d
    return total % 10 == 0

@rpc("AlneNix/preValidateCreditCardNumber")
def pre_validate_credit_card_number(args):
    if not luhn_ok(text(args, "CCNumber").replace(" ", "").replace("-", "")):
        return fail("The credit card number is not valid")
    return ok()


# --- Faxes ---

@rpc("EvbeBex/prepareFax")
def prepare_fax(args):
    count = to_int(args.get("NumFiles"))
    if count is None or count < 1:
        return fail("No files to prepare (NumFiles must be at least 1)")
    paths = []
    for i in range(count):
        given = text(args, "File%d" % i)
        if not given:
            return fail("Missing File%d" % i)
        path = os.path.expanduser(given)   # "~client/name": uploaded into that home by SCP
        if not os.path.isfile(path):
            return fail("File not found: %s" % given)
        paths.append(path)
    # The random part keeps names from repeating across restarts of the stand-in.
    name = "prepared-%04d-%s.ps" % (NEXT["prepared"], secrets.token_hex(4))
    NEXT["prepared"] += 1
    target = os.path.join(CONFIG["prepared_dir"], name)
    try:
        Path(target).write_bytes(b"".join(Path(p).read_bytes() for p in paths))
    except OSError as e:
        return fail("Could not prepare the fax: %s" % e)
    PREPARED[name] = {"path": target, "pages": count}   # one page per joined file
    return ok(PreparedFile=name, HTTPPreparedFile=prepared_url(name))

def check_fax_target(args, file_key):
    """Checks shared by cost and send; returns (error, prepared, country)."""
    prepared = PREPARED.get(text(args, file_key))
    if prepared is None:
        return fail("Unknown prepared file: %s" % text(args, file_key)), None, None
    country = COUNTRY_BY_ID.get(to_int(args.get("CountryId")))
    if country is None:
        return fail("Unknown CountryId: %s" % text(args, "CountryId")), None, None
    if not valid_fax_number(text(args, "FaxNumber")):
        return fail("Invalid fax number: %s" % text(args, "FaxNumber")), None, None
    return None, prepared, country

@rpc("EvbeBex/calculateFaxCost", login=True)
def calculate_fax_cost(args, user):
    error, prepared, country = check_fax_target(args, "PreparedFile")
    if error:
        return error
    name = text(args, "PreparedFile")
    return ok(PreparedFile=name, HTTPPreparedFile=prepared_url(name),
              PagesUploaded=prepared["pages"],
              USDPrice=round(prepared["pages"] * country[4], 2))

def dial(job):
    """The stand-in has no fax line: every dial attempt ends Failed."""
    job["Dials"] += 1
    job["FaxStatusId"] = "F"

def job_struct(job):
    allowed = 0 if job["Refunded"] or job["FaxStatusId"] != "F" else 1
    return ok(EvbeBexJobId=job["EvbeBexJobId"], Date=job["Date"], HTTPFile=job["HTTPFile"],
              ReceiverName=job["ReceiverName"], FaxNumber=job["FaxNumber"],
              CountryId=job["CountryId"], Subject=job["Subject"],
              FaxStatusId=job["FaxStatusId"],
              FaxStatusDescription=FAX_STATUS_TEXT[job["FaxStatusId"]],
              RefundFaxAllowed=allowed, RequeueFaxAllowed=allowed)

@rpc("EvbeBex/sendFaxUsingFaxItCredit", login=True)
def send_fax_using_fax_it_credit(args, user):
    error, prepared, country = check_fax_target(args, "PreviewFile")
    if error:
        return error
    job_id, NEXT["job"] = NEXT["job"], NEXT["job"] + 1
    job = JOBS[job_id] = {
        "EvbeBexJobId": job_id, "Owner": user["Username"],
        "Date": time.strftime("%Y-%m-%d %H:%M:%S"),
        "HTTPFile": prepared_url(text(args, "PreviewFile")), "CountryId": country[0],
        "USDPrice": round(prepared["pages"] * country[4], 2),
        "FaxStatusId": "Q", "Dials": 0, "Refunded": False}
    for key in ("ReceiverName", "FaxNumber", "Subject", "SenderEmail", "ReceiverEmail",
                "CoverPageComments"):
        job[key] = text(args, key)
    dial(job)
    return ok(EvbeBexJobId=job_id)

def refusal(job, action):
    """Requeue and refund are allowed for a failed fax until it is refunded."""
    if job["Refunded"]:
        return fail("This fax has already been refunded")
    if job["FaxStatusId"] != "F":
        return fail("Only a failed fax can be %s" % action)
    return None

@rpc("EvbeBex/getEvbeBexJob", job=True)
def get_evbebex_job(args, user, job):
    return job_struct(job)

def own_jobs(user):
    return [JOBS[i] for i in sorted(JOBS) if JOBS[i]["Owner"] == user["Username"]]

@rpc("EvbeBex/getMySentFaxesIds", login=True)
def get_my_sent_faxes_ids(args, user):
    return ok(EvbeBexJobId=[j["EvbeBexJobId"] for j in own_jobs(user)])

@rpc("EvbeBex/getMySentFaxes", login=True, array=True)
def get_my_sent_faxes(args, user):
    return [job_struct(j) for j in own_jobs(user)]

@rpc("EvbeBex/getMySentFaxesBatch", login=True, array=True)
def get_my_sent_faxes_batch(args, user):
    wanted = args.get("EvbeBexJobId", [])
    wanted = {to_int(i) for i in (wanted if isinstance(wanted, list) else [wanted])}
    return [job_struct(j) for j in own_jobs(user) if j["EvbeBexJobId"] in wanted]

@rpc("EvbeBex/requeueFaxAllowed", job=True)
def requeue_fax_allowed(args, user, job):
    return refusal(job, "requeued") or ok()

@rpc("EvbeBex/requeueFax", job=True)
def requeue_fax(args, user, job):
    error = refusal(job, "requeued")
    if error:
        return error
    number = text(args, "FaxNumber")
    if number:
        if not valid_fax_number(number):
            return fail("Invalid fax number: %s" % number)
        job["FaxNumber"] = number   # requeue to a new number
    dial(job)
    return ok(EvbeBexJobId=job["EvbeBexJobId"])

@rpc("EvbeBex/refundFaxAllowed", job=True)
def refund_fax_allowed(args, user, job):
    return refusal(job, "refunded") or ok()

@rpc("EvbeBex/refundFax", job=True)
def refund_fax(args, user, job):
    error = refusal(job, "refunded")
    if error:
        return error
    job["Refunded"] = True   # billing is not rebuilt: no balance moves
    return ok(EvbeBexJobId=job["EvbeBexJobId"])


# --- HTTP server ---

class Handler(SimpleXMLRPCRequestHandler):
    rpc_paths = ()   # XML-RPC on any path; Welveno posts to "/". Basic auth is ignored.

    def do_GET(self):
        path, body = self.path.split("?", 1)[0], None
        if path.startswith("/prepared/"):
            with LOCK:
                prepared = PREPARED.get(path[len("/prepared/"):])
            if prepared and os.path.isfile(prepared["path"]):
                body, ctype = Path(prepared["path"]).read_bytes(), "application/postscript"
        elif path.startswith("/download"):
            body = ("Welveno %s - placeholder download from the fax service stand-in; "
                    "there is no installer here.\n" % CONFIG["version"]).encode()
            ctype = "text/plain; charset=utf-8"
        if body is None:
            self.send_error(404)
            return
        self.send_response(200)
        self.send_header("Content-Type", ctype)
        self.send_header("Content-Length", str(len(body)))
        self.end_headers()
        self.wfile.write(body)

    def log_message(self, fmt, *args):
        sys.stderr.write("faxserver: %s %s\n" % (self.address_string(), fmt % args))


class Server(socketserver.ThreadingMixIn, SimpleXMLRPCServer):
    daemon_threads = True
    allow_reuse_address = True

def main():
    parser = argparse.ArgumentParser(description=__doc__.splitlines()[0])
    parser.add_argument("--host", default="127.0.0.1")
    parser.add_argument("--port", type=int, default=80)
    parser.add_argument("--state-dir",
                        default=os.path.join(os.path.dirname(os.path.abspath(__file__)), "state"),
                        help="where accounts, fax jobs and prepared faxes are kept (default: state/ "
                             "beside this file); delete it to start afresh")
    parser.add_argument("--version", default="2.873",
                        help="latest Welveno version reported by getVersionInfo")
    parser.add_argument("--download", help="HTTPDownload URL (default: /download/ here)")
    parser.add_argument("--required", action="store_true",
                        help="report the latest version as a required update")
    opts = parser.parse_args()

    url_host = "localhost" if opts.host in ("127.0.0.1", "0.0.0.0", "") else opts.host
    base_url = "http://%s%s" % (url_host, "" if opts.port == 80 else ":%d" % opts.port)
    prepared_dir = os.path.join(opts.state_dir, "prepared")
    os.makedirs(prepared_dir, exist_ok=True)
    CONFIG.update(base_url=base_url, state_dir=opts.state_dir, prepared_dir=prepared_dir,
                  version=opts.version, download=opts.download or base_url + "/download/",
                  required=opts.required)
    load_state()

    server = Server((opts.host, opts.port), requestHandler=Handler, allow_none=False)
    for name, func in METHODS.items():
        server.register_function(func, name)
    sys.stderr.write("faxserver: fax service stand-in on %s/ (state in %s)\n"
                     % (base_url, opts.state_dir))
    try:
        server.serve_forever()
    except KeyboardInterrupt:
        pass
    finally:
        server.server_close()

if __name__ == "__main__":
    main()
