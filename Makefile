# Builds the site with Mono's mcs and runs it: PostgreSQL (cluster 15 main) with db/, the SQL Server
# stand-in (stubs/SqlServer), fastcgi-mono-server4 behind Apache httpd, all on loopback.
WEB_PORT ?= 8080
FCGI_PORT ?= 9000
# Must match the port in web.config's DBConnectionDefault.
TDS_PORT ?= 14330
PG_CONNECTION ?= Host=127.0.0.1;Port=5432;Username=backoffice;Password=backoffice;Database=backoffice
# Must match web.config's SaveCSVsql.
CSV_SQL ?= /var/tmp/backoffice-csv
RUN := $(CURDIR)/run
MCS := mcs -nologo -debug -nowarn:108,109,618
REFS := -r:System.Web.dll -r:System.Data.dll -r:System.Configuration.dll -r:System.Web.Extensions.dll -r:System.Drawing.dll
SRC := $(wildcard src/*.cs)

all: bin/BackOffice.dll bin/sqlserver/SqlServer.dll

bin/DevExpress.Web.dll: $(wildcard stubs/DevExpress/*.cs)
	mkdir -p bin
	$(MCS) -target:library -out:$@ $(REFS) $^

bin/BackOffice.dll: bin/DevExpress.Web.dll $(SRC)
	$(MCS) -target:library -out:$@ $(REFS) -r:bin/DevExpress.Web.dll $(SRC)

bin/sqlserver/SqlServer.dll: $(wildcard stubs/SqlServer/*.cs) stubs/SqlServer/SqlServer.csproj
	dotnet build -nologo -v q -c Release -o bin/sqlserver stubs/SqlServer

start: all
	mkdir -p $(RUN) ExportFiles UploadFiles $(CSV_SQL)
	chmod 1777 $(CSV_SQL)
	@if ! pg_lsclusters -h | grep -q '^15 *main .*online'; then pg_ctlcluster 15 main start && touch $(RUN)/pg-started; fi
	runuser -u postgres -- psql -q -v ON_ERROR_STOP=1 -c "do \$$\$$ begin create role backoffice login password 'backoffice'; exception when duplicate_object then null; end \$$\$$; grant pg_read_server_files to backoffice;"
	runuser -u postgres -- psql -lqt | cut -d'|' -f1 | grep -qw backoffice || runuser -u postgres -- createdb -O backoffice backoffice
	runuser -u postgres -- psql -q -d backoffice -c "grant execute on function pg_read_file(text) to backoffice;"
	cat db/*.sql | PGPASSWORD=backoffice psql -q -v ON_ERROR_STOP=1 -h 127.0.0.1 -U backoffice backoffice
	nohup dotnet bin/sqlserver/SqlServer.dll $(TDS_PORT) "$(PG_CONNECTION)" > $(RUN)/sqlserver.log 2>&1 & echo $$! > $(RUN)/sqlserver.pid
	MONO_IOMAP=all nohup fastcgi-mono-server4 /applications=/:$(CURDIR) /socket=tcp:127.0.0.1:$(FCGI_PORT) > $(RUN)/fastcgi.log 2>&1 & echo $$! > $(RUN)/fastcgi.pid
	WEB_PORT=$(WEB_PORT) FCGI_PORT=$(FCGI_PORT) RUN=$(RUN) SITE=$(CURDIR) apache2 -f $(CURDIR)/conf/httpd.conf -k start
	@for i in $$(seq 60); do curl -fs -o /dev/null http://127.0.0.1:$(WEB_PORT)/stubs/login.aspx && break; sleep 1; done
	@echo "Sign in at http://127.0.0.1:$(WEB_PORT)/stubs/login.aspx"

stop:
	@for p in httpd fastcgi sqlserver; do if [ -f $(RUN)/$$p.pid ]; then kill $$(cat $(RUN)/$$p.pid) || true; fi; done
	@if [ -f $(RUN)/pg-started ]; then kill $$(head -1 /var/lib/postgresql/15/main/postmaster.pid) || true; fi
	rm -f $(RUN)/*.pid $(RUN)/pg-started

test: all
	$(MAKE) start
	WEB_PORT=$(WEB_PORT) PG_CONNECTION="$(PG_CONNECTION)" dotnet test tests; rc=$$?; $(MAKE) stop; exit $$rc

.PHONY: all start stop test
