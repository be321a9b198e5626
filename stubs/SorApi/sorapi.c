/* Stand-in for SorApi.dll, the broker's native order-routing client, which can't be had here.
 * It reads the server address it answers at, users (password, sgnact, flow control), accounts
 * (cash), certificates and reference prices with margins from sorapi-data.txt beside it, signs
 * users in, fills new orders at once, keeps each user's reports for 0x83, and answers QBal, QBalF
 * and QINV from the account's cash and fills. Each client runs its requests on a thread of its
 * own and answers through the callbacks it was created with. */
#define _GNU_SOURCE
#include <limits.h>
#include <pthread.h>
#include <stdarg.h>
#include <stdlib.h>
#include <strings.h>
#include <time.h>
#include "signature.h"

#define REQ_FIELDS "BrkNo,IvacNo,SubacNo,Side,Symbol,Qty,PriType,TIF,Price,PosEff,DigSgn"
#define ORD_FIELDS "OrgSorRID,OrgUser,BrkNo,IvacNo,SubacNo,Side,Symbol,OrgTIF,OrgPriType,OrgPri,OrgQty,OrgPosEff"
#define NEW_FIELDS "OrgSorRID,OrdNo,TIF,PriType,Pri,PosEff,LeavesQty,CumQty,OrderSt,TrxHHMMSSsss,LastMessage"
#define DEAL_FIELDS "OrgSorRID,DealQty,DealPri,CumQty,CumAmt,CumAmtLeg1,LeavesQty,OrderSt,LastDealHHMMSSsss"
#define QBAL_FIELDS "TIME,ODATE,QTIME,BKNO,ACNO,MCODE,IMAMT,MMAMT,UNPL,EXAMT,FEE,FTAX,RPRL,EXRATE,VPAMT,ORLPL,PMAMT,BALV,TASKID"
#define QBALF_FIELDS "TIME,BKNO,ACNO,CURRENCY,EXAMT,UNPL,RPRL,BALV,TASKID"
#define QINV_FIELDS "BKNO,ACNO,TDATE,SIDE,SYMB,OQTY,TPRI,DTYPE,MSG,OTAMT,MTAMT,FUTEAMT,TASKID"
enum { ORDER_ACCEPTED = 1, ORDER_FILLED = 2, ORDER_REJECTED = 9 };
enum { STATE_DISCONNECTED, STATE_CONNECTING, STATE_CONNECTED };

/* Task results: a table and a field both start with their properties. */
typedef struct { char *name; char *keys[4], *vals[4]; int count; } Props;
typedef struct { Props props; } Field;
typedef struct { Props props; unsigned nfields, nrecs; Field *fields; char **values; } Table;
typedef struct { char *work_id; unsigned ntables; Table *tables[16]; } Result;

typedef struct { char symbol[32], date[16]; long qty; double avg; } Position;
typedef struct { char brk[16], ivac[32], sub[16]; double cash, realized; int npos; Position pos[32]; } Account;
typedef struct Client Client;
typedef struct { char id[64], password[64]; int sgnact, orate, oratems, nacc; Account acc[4]; Client *session; char *reports; } User;
typedef struct { char symbol[32]; double price, point_value, initial_margin, maintenance_margin; } Price;
static struct { int loaded; char server[128]; int nusers, nprices; User users[16]; Price prices[32]; long next_rid; pthread_mutex_t lock; }
    store = { .lock = PTHREAD_MUTEX_INITIALIZER };

typedef struct {
    void (*unknown)(Client **, void *, unsigned, const char *, unsigned);
    void (*connection)(Client **, void *, const char *);
    void (*connected)(Client **, void *);
    void (*task_result)(Client **, void *, Result **);
    void (*chg_pass)(Client **, void *, const char *, const char *);
    void (*request_ack)(Client **, void *, unsigned, const char *);
    void (*report)(Client **, void *, const char *);
    void (*deleted)(Client **, void *);
} Delegates;
typedef struct Job { int kind; unsigned code; char *a, *b, *c; struct Job *next; } Job;
enum { JOB_CONNECT, JOB_DISCONNECT, JOB_CHGPASS, JOB_REQUEST };
struct Client {
    Client *self; Delegates cb; void *user_data; pthread_t thread; pthread_mutex_t lock; pthread_cond_t cond;
    Job *head, *tail; int quit, state; User *user; Result *sign_in;
};

static char *dupf(const char *fmt, ...)
{
    va_list ap; char *s;
    va_start(ap, fmt);
    if (vasprintf(&s, fmt, ap) < 0) s = NULL;
    va_end(ap);
    return s;
}

static void load_store(void)
{
    char line[512];
    if (store.loaded) return;
    store.loaded = 1;
    FILE *f = sor_data_file((void *)load_store);
    while (f && fgets(line, sizeof line, f)) {
        User *u = &store.users[store.nusers];
        Price *p = &store.prices[store.nprices];
        char owner[64]; Account a = { 0 };
        if (sscanf(line, "server %127s", store.server) == 1) continue;
        if (sscanf(line, "user %63s %63s %d %d %d", u->id, u->password, &u->sgnact, &u->orate, &u->oratems) == 5) store.nusers++;
        else if (sscanf(line, "price %31s %lf %lf %lf %lf", p->symbol, &p->price, &p->point_value,
                        &p->initial_margin, &p->maintenance_margin) == 5) store.nprices++;
        else if (sscanf(line, "account %63s %15s %31s %15s %lf", owner, a.brk, a.ivac, a.sub, &a.cash) == 5)
            for (int i = 0; i < store.nusers; i++)
                if (!strcmp(store.users[i].id, owner)) {
                    if (!strcmp(a.sub, "-")) a.sub[0] = 0;
                    store.users[i].acc[store.users[i].nacc++] = a;
                }
    }
    if (f) fclose(f);
}

/* ---- task results ---- */
static Table *table_new(Result *r, const char *name, const char *fields)
{
    Table *t = calloc(1, sizeof *t);
    char *copy = strdup(fields), *save = NULL;
    t->props.name = strdup(name);
    t->fields = calloc(32, sizeof(Field));
    for (char *f = strtok_r(copy, ",", &save); f; f = strtok_r(NULL, ",", &save))
        t->fields[t->nfields++].props.name = strdup(f);
    free(copy);
    r->tables[r->ntables++] = t;
    return t;
}

/* Adds a record whose values are given as one text, separated by '|'. */
static void table_add(Table *t, const char *fmt, ...)
{
    va_list ap; char *text, *save = NULL, *v;
    va_start(ap, fmt);
    if (vasprintf(&text, fmt, ap) < 0) text = strdup("");
    va_end(ap);
    t->values = realloc(t->values, (t->nrecs + 1) * t->nfields * sizeof(char *));
    v = strtok_r(text, "|", &save);
    for (unsigned i = 0; i < t->nfields; i++, v = v ? strtok_r(NULL, "|", &save) : NULL)
        t->values[t->nrecs * t->nfields + i] = strdup(v && strcmp(v, "-") ? v : "");
    t->nrecs++;
    free(text);
}

static void props_free(Props *p)
{
    free(p->name);
    for (int i = 0; i < p->count; i++) { free(p->keys[i]); free(p->vals[i]); }
}

static void result_free(Result *r)
{
    if (!r) return;
    for (unsigned i = 0; i < r->ntables; i++) {
        Table *t = r->tables[i];
        for (unsigned j = 0; j < t->nfields; j++) props_free(&t->fields[j].props);
        for (unsigned j = 0; j < t->nfields * t->nrecs; j++) free(t->values[j]);
        props_free(&t->props); free(t->fields); free(t->values); free(t);
    }
    free(r->work_id); free(r);
}

const char *CSorClient_TaskResult_WorkID(Result *r) { return r ? r->work_id : ""; }
unsigned CSorClient_TaskResult_TablesCount(Result *r) { return r ? r->ntables : 0; }
Table *CSorClient_TaskResult_IndexTable(Result *r, unsigned i) { return r && i < r->ntables ? r->tables[i] : NULL; }
Table *CSorClient_TaskResult_NameTable(Result *r, const char *name)
{
    for (unsigned i = 0; r && i < r->ntables; i++)
        if (!strcmp(r->tables[i]->props.name, name)) return r->tables[i];
    return NULL;
}
const char *CSorClient_Properties_Name(Props *p) { return p ? p->name : ""; }
const char *CSorClient_Properties_Get(Props *p, const char *key)
{
    for (int i = 0; p && i < p->count; i++)
        if (!strcmp(p->keys[i], key)) return p->vals[i];
    return "";
}
unsigned CSorClient_Fields_Count(Table *t) { return t ? t->nfields : 0; }
Field *CSorClient_Fields_IndexField(Table *t, unsigned i) { return t && i < t->nfields ? &t->fields[i] : NULL; }
unsigned CSorClient_Fields_IndexOf(Table *t, const char *name)
{
    for (unsigned i = 0; t && i < t->nfields; i++)
        if (!strcmp(t->fields[i].props.name, name)) return i;
    return UINT_MAX;
}
unsigned CSorClient_Table_RecordsCount(Table *t) { return t ? t->nrecs : 0; }
const char *CSorClient_Table_RetrieveValue(Table *t, unsigned record, unsigned field)
{
    return t && record < t->nrecs && field < t->nfields ? t->values[record * t->nfields + field] : "";
}

/* ---- trading ---- */
static Price *find_price(const char *symbol)
{
    for (int i = 0; i < store.nprices; i++)
        if (!strcmp(store.prices[i].symbol, symbol)) return &store.prices[i];
    return NULL;
}

static User *find_user(const char *id)
{
    for (int i = 0; i < store.nusers; i++)
        if (!strcmp(store.users[i].id, id)) return &store.users[i];
    return NULL;
}

static Account *find_account(User *u, const char *ivac)
{
    for (int i = 0; ivac && i < u->nacc; i++)
        if (!strcmp(u->acc[i].ivac, ivac)) return &u->acc[i];
    return NULL;
}

static void now_text(char *date, char *time_ms)
{
    struct timespec ts; struct tm tm;
    clock_gettime(CLOCK_REALTIME, &ts);
    localtime_r(&ts.tv_sec, &tm);
    if (date) strftime(date, 16, "%Y%m%d", &tm);
    if (time_ms) sprintf(time_ms, "%02d%02d%02d%03ld", tm.tm_hour, tm.tm_min, tm.tm_sec, ts.tv_nsec / 1000000);
}

static void fill(Account *a, const char *symbol, long delta, double price, double point_value)
{
    Position *p = NULL;
    for (int i = 0; i < a->npos && !p; i++)
        if (!strcmp(a->pos[i].symbol, symbol)) p = &a->pos[i];
    if (!p) {
        p = &a->pos[a->npos++];
        memset(p, 0, sizeof *p);
        snprintf(p->symbol, sizeof p->symbol, "%s", symbol);
    }
    if (p->qty == 0 || (p->qty > 0) == (delta > 0)) {
        if (p->qty == 0) now_text(p->date, NULL);
        p->avg = (labs(p->qty) * p->avg + labs(delta) * price) / labs(p->qty + delta);
    } else {
        long closing = labs(delta) < labs(p->qty) ? labs(delta) : labs(p->qty);
        a->realized += closing * (price - p->avg) * (p->qty > 0 ? 1 : -1) * point_value;
        if (labs(delta) > labs(p->qty)) { p->avg = price; now_text(p->date, NULL); }
    }
    p->qty += delta;
    if (p->qty == 0) p->avg = 0;
}

/* The unrealized P&L and the initial and maintenance margins of the account's open positions. */
static double unrealized(Account *a, double *initial_margin, double *maintenance_margin)
{
    double sum = 0;
    *initial_margin = *maintenance_margin = 0;
    for (int i = 0; i < a->npos; i++) {
        Price *pr = find_price(a->pos[i].symbol);
        if (!pr) continue;
        sum += (pr->price - a->pos[i].avg) * a->pos[i].qty * pr->point_value;
        *initial_margin += labs(a->pos[i].qty) * pr->initial_margin;
        *maintenance_margin += labs(a->pos[i].qty) * pr->maintenance_margin;
    }
    return sum;
}

/* Splits a request "-----ID\001F1\001F2..." into its id and fields; returns the field count. */
static int split_request(char *text, char **id, char **fields, int max)
{
    int n = 0;
    char *s = text;
    while (*s == '-') s++;
    *id = s;
    while (n < max && (s = strchr(s, '\001'))) { *s++ = 0; fields[n++] = s; }
    return n;
}

static const char *param(char **fields, int n, const char *key)
{
    size_t len = strlen(key);
    for (int i = 1; i < n; i++)
        if (!strncasecmp(fields[i], key, len) && fields[i][len] == '=') return fields[i] + len + 1;
    return NULL;
}

static void append_report(User *u, const char *text)
{
    char *all = u->reports ? dupf("%s%s", u->reports, text) : strdup(text);
    free(u->reports);
    u->reports = all;
}

/* A new order: fields are the REQ:TwfNew values after its ID; returns the report lines. */
static char *new_order(User *u, const char *request, char **f, int n)
{
    char secret[256], sig[64], hhmmss[16], *unsigned_text = strdup(request), *last;
    const char *message = "";
    long rid = ++store.next_rid, qty = n > 5 ? atol(f[5]) : 0;
    Account *a = find_account(u, n > 1 ? f[1] : NULL);
    Price *pr = n > 4 ? find_price(f[4]) : NULL;
    int market = n > 6 && !strcmp(f[6], "M");
    double price = market && pr ? pr->price : n > 8 ? atof(f[8]) : 0;

    if ((last = strrchr(unsigned_text, '\001'))) last[1] = 0;
    if (n < 11) message = "Incomplete order request";
    else if (!a) message = "Account not found";
    else if (!pr) message = "Unknown symbol";
    else if (qty <= 0 || price <= 0) message = "Invalid quantity or price";
    else if (u->sgnact && !*f[10]) message = "Digital signature required";
    else if (u->sgnact && (!sor_cert_secret((void *)new_order, f[1], secret, sizeof secret)
             || (sor_signature(secret, unsigned_text, sig, sizeof sig), strcmp(sig, f[10]))))
        message = "Digital signature invalid";
    free(unsigned_text);
    now_text(NULL, hhmmss);

#define F(i) (n > (i) ? f[i] : "")
    char *text = dupf("TwfOrd\n%ld\001%s\001%s\001%s\001%s\001%s\001%s\001%s\001%s\001%s\001%s\001%s"
                      "\nTwfOrd\001TwfNew\n%ld\001F%05ld\001%s\001%s\001%.2f\001%s\001%ld\001%d\001%d\001%s\001%s\n",
                      rid, u->id, F(0), F(1), F(2), F(3), F(4), F(7), F(6), F(8), F(5), F(9),
                      rid, rid, F(7), F(6), price, F(9), *message ? 0 : qty, 0,
                      *message ? ORDER_REJECTED : ORDER_ACCEPTED, hhmmss, message);
    if (!*message) {
        fill(a, f[4], !strcmp(f[3], "S") ? -qty : qty, price, pr->point_value);
        char *deal = dupf("%sTwfOrd\001TwfDeal\n%ld\001%ld\001%.2f\001%ld\001%.2f\001%.2f\0010\001%d\001%s\n\n%ld\001%.2f\001%s\n",
                          text, rid, qty, price, qty, qty * price, qty * price, ORDER_FILLED, hhmmss, qty, price, hhmmss);
        free(text);
        text = deal;
    }
#undef F
    append_report(u, text);
    return text;
}

/* QBal, QBalF and QINV; an unknown account gives a one-field ErrMsg table. */
static Result *query(User *u, const char *id, char **f, int n)
{
    Result *r = calloc(1, sizeof *r);
    char date[16], hms[16];
    const char *task = n > 0 ? f[0] : "", *ivac = param(f, n, "ivac");
    Account *a = find_account(u, ivac);
    now_text(date, hms);
    hms[6] = 0;
    r->work_id = strdup(id);
    if (!a) {
        table_add(table_new(r, "Error", "ErrMsg"), "Account %s not found", ivac ? ivac : "");
        return r;
    }
    double im, mm, unpl = unrealized(a, &im, &mm), balance = a->cash + a->realized;
    if (!strcmp(task, "QBal")) {
        const char *mcode = param(f, n, "MCODE");
        table_add(table_new(r, "QBal", QBAL_FIELDS), "%s|%s|%s|%s|%s|%s|%.2f|%.2f|%.2f|%.2f|0|0|%.2f|1|0|0|0|%.2f|QBal",
                  hms, date, hms, a->brk, a->ivac, mcode ? mcode : "TWD", im, mm, unpl, balance, a->realized, balance + unpl);
    } else if (!strcmp(task, "QBalF")) {
        const char *currency = param(f, n, "CURRENCY");
        table_add(table_new(r, "QBalF", QBALF_FIELDS), "%s|%s|%s|%s|%.2f|%.2f|%.2f|%.2f|QBalF",
                  hms, a->brk, a->ivac, currency ? currency : "USD", balance, unpl, a->realized, balance + unpl);
    } else if (!strcmp(task, "QINV")) {
        Table *t = table_new(r, "QINV", QINV_FIELDS);
        for (int i = 0; i < a->npos; i++) {
            Position *p = &a->pos[i];
            Price *pr = find_price(p->symbol);
            if (p->qty == 0 || !pr) continue;
            table_add(t, "%s|%s|%s|%s|%s|%ld|%.2f|TWD|-|%.2f|%.2f|%.2f|QINV", a->brk, a->ivac, p->date, p->qty > 0 ? "B" : "S",
                      p->symbol, labs(p->qty), p->avg, labs(p->qty) * pr->initial_margin, labs(p->qty) * pr->maintenance_margin,
                      (pr->price - p->avg) * p->qty * pr->point_value);
        }
    } else {
        table_add(table_new(r, "Error", "ErrMsg"), "Unknown task %s", task);
    }
    return r;
}

static Result *sign_in_result(User *u)
{
    Result *r = calloc(1, sizeof *r);
    char flow[64];
    r->work_id = strdup("SignOn");
    table_add(table_new(r, "head", "sgnact,UserId"), "%d|%s", u->sgnact, u->id);
    Table *accs = table_new(r, "Accs", "BrkNo,IvacNo,SubacNo");
    for (int i = 0; i < u->nacc; i++)
        table_add(accs, "%s|%s|%s", u->acc[i].brk, u->acc[i].ivac, *u->acc[i].sub ? u->acc[i].sub : "-");
    snprintf(flow, sizeof flow, "%d|%d", u->orate, u->oratems);
    table_add(table_new(r, "FlowCtrl", "ORate,ORateMS"), "%s", flow);
    Table *req = table_new(r, "REQ:TwfNew", REQ_FIELDS);
    req->props.keys[0] = strdup("ID");
    req->props.vals[0] = strdup("TwfNew");
    req->props.count = 1;
    table_new(r, "ORD:TwfOrd", ORD_FIELDS);
    table_new(r, "RPT:TwfNew", NEW_FIELDS);
    table_new(r, "RPT:TwfDeal", DEAL_FIELDS);
    return r;
}

/* ---- the client ---- */
static void release_session(Client *c)
{
    pthread_mutex_lock(&store.lock);
    if (c->user && c->user->session == c) c->user->session = NULL;
    c->user = NULL;
    pthread_mutex_unlock(&store.lock);
    result_free(c->sign_in);
    c->sign_in = NULL;
    c->state = STATE_DISCONNECTED;
}

/* A new sign-in first ends the client's session, whether it is accepted or refused. */
static void run_connect(Client *c, Job *j)
{
    const char *error = NULL;
    release_session(c);
    c->state = STATE_CONNECTING;
    pthread_mutex_lock(&store.lock);
    load_store();
    User *u = find_user(j->b);
    int reached = !strcmp(j->a, store.server);
    if (!reached) error = "Connect fail (10061): the target machine actively refused it.";
    else if (!u) error = "SignOn fail (20003): unknown user.";
    else if (strcmp(u->password, j->c)) error = "SignOn fail (20004): wrong password.";
    else if (u->session && u->session != c) error = "SignOn fail: Dup signon.";
    else { u->session = c; c->user = u; c->sign_in = sign_in_result(u); c->state = STATE_CONNECTED; }
    pthread_mutex_unlock(&store.lock);
    /* Reaching the server is reported as "OnConnect" before the sign-on's outcome. */
    if (reached) c->cb.connection(&c->self, c->user_data, "OnConnect");
    if (error) {
        c->state = STATE_DISCONNECTED;
        c->cb.connection(&c->self, c->user_data, error);
    } else {
        c->cb.connected(&c->self, c->user_data);
    }
}

static void run_request(Client *c, Job *j)
{
    char *fields[32], *id, *text = strdup(j->a);
    int n = split_request(text, &id, fields, 32);
    char *report = NULL;
    Result *result = NULL;
    if (!c->user) { free(text); return; }
    c->cb.request_ack(&c->self, c->user_data, j->code, id);
    pthread_mutex_lock(&store.lock);
    if (j->code == 0x83) report = c->user->reports ? strdup(c->user->reports) : NULL;
    else if (j->code == 0x81 && n > 0 && !strcmp(fields[0], "TwfNew")) {
        const char *request = strchr(j->a, '\001');
        report = new_order(c->user, request ? request : "", fields + 1, n - 1);
    }
    else if (j->code == 0x80) result = query(c->user, id, fields, n);
    pthread_mutex_unlock(&store.lock);
    if (report) c->cb.report(&c->self, c->user_data, report);
    else if (result) c->cb.task_result(&c->self, c->user_data, &result);
    else if (j->code != 0x83) c->cb.unknown(&c->self, c->user_data, j->code, j->a, (unsigned)strlen(j->a));
    free(report); free(text); result_free(result);
}

static void run(Client *c, Job *j)
{
    switch (j->kind) {
    case JOB_CONNECT: run_connect(c, j); break;
    case JOB_DISCONNECT:
        release_session(c);
        c->cb.connection(&c->self, c->user_data, "Disconnect()");
        break;
    case JOB_CHGPASS: {
        const char *answer = "Password changed.";
        pthread_mutex_lock(&store.lock);
        load_store();
        User *u = find_user(j->a);
        if (!u) answer = "ChgPass fail (20003): unknown user.";
        else if (strcmp(u->password, j->b)) answer = "ChgPass fail (20004): wrong password.";
        else snprintf(u->password, sizeof u->password, "%s", j->c);
        pthread_mutex_unlock(&store.lock);
        c->cb.chg_pass(&c->self, c->user_data, j->a, answer);
        break;
    }
    case JOB_REQUEST: run_request(c, j); break;
    }
}

static void *worker(void *arg)
{
    Client *c = arg;
    for (;;) {
        pthread_mutex_lock(&c->lock);
        while (!c->head && !c->quit) pthread_cond_wait(&c->cond, &c->lock);
        Job *j = c->head;
        if (j) { c->head = j->next; if (!c->head) c->tail = NULL; }
        pthread_mutex_unlock(&c->lock);
        if (!j) return NULL;
        run(c, j);
        free(j->a); free(j->b); free(j->c); free(j);
    }
}

static void enqueue(Client *c, int kind, unsigned code, const char *a, const char *b, const char *c3)
{
    Job *j = calloc(1, sizeof *j);
    j->kind = kind; j->code = code;
    j->a = a ? strdup(a) : NULL; j->b = b ? strdup(b) : NULL; j->c = c3 ? strdup(c3) : NULL;
    pthread_mutex_lock(&c->lock);
    if (c->tail) c->tail->next = j; else c->head = j;
    c->tail = j;
    pthread_cond_signal(&c->cond);
    pthread_mutex_unlock(&c->lock);
}

Client *CSorClient_Create(const Delegates *delegates, void *user_data)
{
    Client *c = calloc(1, sizeof *c);
    c->self = c;
    c->cb = *delegates;
    c->user_data = user_data;
    pthread_mutex_init(&c->lock, NULL);
    pthread_cond_init(&c->cond, NULL);
    pthread_create(&c->thread, NULL, worker, c);
    return c;
}

Client *CSorClient_Create_OnMessageLoop(const Delegates *delegates, void *user_data)
{
    return CSorClient_Create(delegates, user_data);
}

void CSorClient_Delete(Client **cli)
{
    Client *c = cli ? *cli : NULL;
    if (!c) return;
    pthread_mutex_lock(&c->lock);
    c->quit = 1;
    pthread_cond_signal(&c->cond);
    pthread_mutex_unlock(&c->lock);
    pthread_join(c->thread, NULL);
    release_session(c);
    if (c->cb.deleted) c->cb.deleted(&c->self, c->user_data);
    pthread_mutex_destroy(&c->lock);
    pthread_cond_destroy(&c->cond);
    free(c);
    *cli = NULL;
}

void CSorClient_Connect(Client **cli, const char *address, const char *name, const char *version,
                        const char *system_id, const char *user, const char *password)
{
    if (!cli || !*cli) return;
    (*cli)->state = STATE_CONNECTING;
    enqueue(*cli, JOB_CONNECT, 0, address, user, password);
}

void CSorClient_Disconnect(Client **cli) { if (cli && *cli) enqueue(*cli, JOB_DISCONNECT, 0, NULL, NULL, NULL); }
int CSorClient_State(Client **cli) { return cli && *cli ? (*cli)->state : STATE_DISCONNECTED; }
char CSorClient_IsSessionConnected(Client **cli) { return cli && *cli && (*cli)->state == STATE_CONNECTED; }
Result *CSorClient_SgnResult(Client **cli) { return cli && *cli ? (*cli)->sign_in : NULL; }

char CSorClient_ChgPass(Client **cli, const char *user, const char *password, const char *new_password)
{
    if (!cli || !*cli) return 0;
    enqueue(*cli, JOB_CHGPASS, 0, user, password, new_password);
    return 1;
}

/* Not connected: the request has no effect. */
char CSorClient_SendSorRequest(Client **cli, unsigned code, const char *request, unsigned length)
{
    if (!cli || !*cli || (*cli)->state != STATE_CONNECTED || !request) return 0;
    enqueue(*cli, JOB_REQUEST, code, request, NULL, NULL);
    return 1;
}
