# LiquidVideo with Debian's Mono: `make` builds bin/, `make test` runs the tests, `make run` starts it
BIN = bin
OBJ = $(BIN)/obj
MCS = mcs -sdk:4.8 -debug
RESOURCES = src/resources
STREAMS = Dropper.cur DropperBoxed.bmp DropperUnboxed.bmp snap.bmp snapdn.bmp close.bmp closedn.bmp
EXE_SOURCES = $(wildcard src/*.cs src/*/*.cs)
EXE_RESOURCES = $(OBJ)/LiquidVideo.LiquidWindow.resources $(OBJ)/LiquidVideo.Properties.Resources.resources
IMAGES = $(wildcard $(RESOURCES)/*.png $(RESOURCES)/*.bmp $(RESOURCES)/*.ico)
STUBS = $(BIN)/Interop.SHDocVw.dll $(BIN)/BandObjectLib.dll $(BIN)/libuser32.so
FILES = $(BIN)/back.rgn $(BIN)/media/fish.mpg $(BIN)/LiquidVideo.exe.config

all: $(BIN)/LiquidVideo.exe $(STUBS) $(FILES)

$(OBJ)/LiquidVideo.LiquidWindow.resources: src/WindowSelector/LiquidWindow.resx $(IMAGES)
	@mkdir -p $(OBJ)
	resgen $< $@

$(OBJ)/LiquidVideo.Properties.Resources.resources: $(RESOURCES)/Resources.resx $(IMAGES)
	@mkdir -p $(OBJ)
	resgen $< $@

$(BIN)/LiquidVideo.exe: $(EXE_SOURCES) $(EXE_RESOURCES) $(addprefix $(RESOURCES)/,$(STREAMS)) $(BIN)/Interop.SHDocVw.dll $(BIN)/BandObjectLib.dll
	$(MCS) -target:winexe -out:$@ -r:System.Windows.Forms -r:System.Drawing -r:$(BIN)/Interop.SHDocVw.dll -r:$(BIN)/BandObjectLib.dll \
		$(addprefix -resource:,$(EXE_RESOURCES)) $(foreach s,$(STREAMS),-resource:$(RESOURCES)/$(s),LiquidVideo.Resources.$(s)) $(EXE_SOURCES)

$(BIN)/BandObjectLib.dll: stubs/BandObjectLib.cs
	@mkdir -p $(BIN)
	$(MCS) -target:library -out:$@ $<

$(BIN)/Interop.SHDocVw.dll: stubs/SHDocVw.cs $(BIN)/BandObjectLib.dll
	$(MCS) -target:library -out:$@ -r:System.Windows.Forms -r:$(BIN)/BandObjectLib.dll $<

$(BIN)/libuser32.so: stubs/user32.c
	@mkdir -p $(BIN)
	gcc -shared -fPIC -o $@ $< $(shell pkg-config --cflags mono-2) -lX11 -lgdiplus

$(BIN)/%: src/%
	@mkdir -p $(dir $@)
	cp $< $@

$(BIN)/LiquidVideo.Tests.dll: tests/*.cs all
	$(MCS) -target:library -out:$@ -r:/usr/lib/cli/nunit.framework-2.6.3/nunit.framework.dll -r:System.Windows.Forms -r:System.Drawing -r:$(BIN)/LiquidVideo.exe -r:$(BIN)/Interop.SHDocVw.dll -r:$(BIN)/BandObjectLib.dll tests/*.cs

test: $(BIN)/LiquidVideo.Tests.dll
	cd $(BIN) && nunit-console -nologo -noshadow -domain:None LiquidVideo.Tests.dll

run: all
	mono $(BIN)/LiquidVideo.exe

clean:
	rm -rf $(BIN)

.PHONY: all test run clean
